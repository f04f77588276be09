// The caller's or host's part, and no more: see README for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Devices.Printer.Base;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using MelriVik.Omni.Domain.DataModel.Pos.Replication;
using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions;
using MelriVik.Omni.Domain.Services.Pos.TenderTypes;
using MelriVik.Omni.Domain.Services.Pos.Transactions;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.LoyaltyContacts;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Recommendations;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Replication;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Terminals;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Transactions;
using Newtonsoft.Json;
using Plugin.Settings;

public static class Program
{
    /// <summary>
    /// The shape of the receipt file that print reads: the printer's config and the lines to print.
    /// </summary>
    private class Receipt
    {
        public PrinterConfig Config { get; set; }
        public List<PrintLine> Lines { get; set; }
    }

    public static async Task<int> Main(string[] args)
    {
        // The first argument picks the mode; none, or an unknown one, prints the usage and returns
        // 1. Each case reads its arguments by position, so too few arguments throw.
        switch (args.FirstOrDefault())
        {
            case "print":
                return await Print(args[1], args[2], args[3]);
            case "point":
                return await PointHost.Run(args[1..]);
            case "nets":
                return NetsHost.Run(args.Skip(1).ToList());
            case "service":
                // A missing second argument gives null, which makes Service stop after the lookups
                // and skip the transaction steps.
                return Service(args[1], args.ElementAtOrDefault(2));
            default:
                Console.Error.WriteLine("usage: see README.md");
                return 1;
        }
    }

    /// <summary>
    /// The back-office client as the POS uses it: replicate items page by page, look a contact up by card.
    /// </summary>
    private static int Service(string serviceUrl, string transactionFile)
    {
        // BaseRepository.PostData reads ServiceUrl on each call, so it is set before the first
        // request.
        CrossSettings.Current.AddOrUpdateValue("ServiceUrl", serviceUrl);
        var replication = new ReplicationRepository();
        string lastKey = null;
        ReplItemResponse page;
        do
        {
            // The first page is asked for with a null key and each later one with the previous
            // page's LastKey. Paging stops once a page reports no records remaining, and at least
            // one page is always fetched.
            page = replication.ReplicateItems("POS", "POS", "S0001", 2, true, lastKey, null);
            lastKey = page.LastKey;
            Console.WriteLine($"Items page to key {page.LastKey} of {page.MaxKey} ({page.RecordsRemaining} remaining): " +
                string.Join(", ", page.Records.Select(item => $"{item.Id} {item.Description}")));
        }
        while (page.RecordsRemaining > 0);

        var contact = new LoyaltyContactRepository().ContactGetByCardId("10021", 10);
        Console.WriteLine($"Card 10021: {contact.Name} <{contact.Email}>");
        var recommendations = new RecommendationsRepository();
        // Recommendations are asked for only when the service reports them active, and they are
        // for the contact found by card.
        if (recommendations.IsActive())
        {
            Console.WriteLine("Recommended with 40020: " + string.Join(", ", recommendations.GetRecommendedItemIDList(contact.Id, "S0001", new List<string> { "40020" })));
        }
        var terminals = new TerminalRepository();
        Console.WriteLine($"Registration: '{terminals.Registration("P0001", "device-1", TerminalRepository.AppType.Pos)}', last receipt {terminals.GetLastReceiptID("P0001")}");
        if (transactionFile == null)
        {
            return 0;
        }

        // The POS's own parts: its local store of the transaction and its tender types.
        var transactions = new TransactionRepository();
        var local = new LocalTransactions();
        // The transaction read from the file is calculated first. The calculated one, not the
        // file's, is then posted with the local store and the tender types below.
        var calculated = transactions.RetailTransactionCalc(JsonConvert.DeserializeObject<RetailTransaction>(File.ReadAllText(transactionFile)), local).Transaction;
        Console.WriteLine($"Calculated {calculated.Id}: gross {calculated.GrossAmount}, paid {calculated.PaymentAmount}, balance {calculated.BalanceAmount}");
        var posted = transactions.TransactionPostPreCalc(calculated, local, new TenderTypes()).Transaction;
        Console.WriteLine($"Posted {posted.Id} as receipt {posted.ReceiptNumber}");
        foreach (var line in transactions.PrintXZReport("S0001", "P0001", "101", true))
        {
            // Image lines show the length of their Base64 logo instead of text.
            Console.WriteLine($"X report {line.LineType}: {(line.LineType == PrintLineType.Image ? $"logo of {line.Base64Image.Length} Base64 characters" : line.Text)}");
        }
        return 0;
    }

    /// <summary>
    /// Recovery does nothing here: the transaction handed in is ignored.
    /// </summary>
    private class LocalTransactions : ILocalTransactionRepository
    {
        public void RecoverRetailTransaction(RetailTransaction retailTransaction)
        {
        }
    }

    private class TenderTypes : ITenderTypeRepository
    {
        /// <summary>
        /// Every call returns the same cash tender with id 1, carrying the function asked for; the
        /// currency, store and default flag are ignored.
        /// </summary>
        public TenderType GetTenderType(TenderTypeFunction function, bool foreignCurrency, string storeId, bool defaultType)
        {
            return new TenderType { Id = "1", Name = TenderTypeName.Cash, Function = function };
        }
    }

    private static async Task<int> Print(string kind, string address, string receiptFile)
    {
        var receipt = JsonConvert.DeserializeObject<Receipt>(File.ReadAllText(receiptFile));
        // epson-bt and zebra choose their printers; any other kind, the default included, uses the
        // Epson network printer.
        PrinterBase printer = kind switch
        {
            "epson-bt" => new Infrastructure.Devices.Printer.EpsonEpos.Bluetooth.Printer(new Android.Content.Context(), PrinterModels.TM_M30, PrinterLanguages.Ank),
            "zebra" => new Infrastructure.Devices.Printer.LinkOS.Internet.Printer(72),
            _ => new Infrastructure.Devices.Printer.EpsonEpos.Internet.Printer(new Android.Content.Context(), PrinterModels.TM_M30, PrinterLanguages.Ank),
        };
        // A failed connection returns 2 without printing.
        if (!await printer.Connect(address))
        {
            Console.Error.WriteLine($"Cannot connect to {address}");
            return 2;
        }
        Console.WriteLine($"Printed: {await printer.PrintReceipt(receipt.Lines, true, receipt.Config)}");
        return 0;
    }
}
