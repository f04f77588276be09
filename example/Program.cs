// The caller's or host's part, and no more: see README for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Infrastructure.Devices.Printer.Base;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using Newtonsoft.Json;

public static class Program
{
    private class Receipt
    {
        public PrinterConfig Config { get; set; }
        public List<PrintLine> Lines { get; set; }
    }

    public static async Task<int> Main(string[] args)
    {
        switch (string.Join(" ", args[..Math.Min(2, args.Length)]))
        {
            case "print epson-bt":
            case "print epson-net":
            case "print zebra":
                return await Print(args[1], args[2], args[3]);
            default:
                Console.Error.WriteLine("usage: see README.md");
                return 1;
        }
    }

    private static async Task<int> Print(string kind, string address, string receiptFile)
    {
        var receipt = JsonConvert.DeserializeObject<Receipt>(File.ReadAllText(receiptFile));
        PrinterBase printer = kind switch
        {
            "epson-bt" => new Infrastructure.Devices.Printer.EpsonEpos.Bluetooth.Printer(new Android.Content.Context(), PrinterModels.TM_M30, PrinterLanguages.Ank),
            "zebra" => new Infrastructure.Devices.Printer.LinkOS.Internet.Printer(72),
            _ => new Infrastructure.Devices.Printer.EpsonEpos.Internet.Printer(new Android.Content.Context(), PrinterModels.TM_M30, PrinterLanguages.Ank),
        };
        if (!await printer.Connect(address))
        {
            Console.Error.WriteLine($"Cannot connect to {address}");
            return 2;
        }
        Console.WriteLine($"Printed: {await printer.PrintReceipt(receipt.Lines, true, receipt.Config)}");
        return 0;
    }
}
