/*
 * Tests TransactionRepository's calculation, refund, posting, suspension, printing, shift and
 * email calls against the shared service, reading back the JSON each call sent from the service's
 * recorded requests. The test class implements ILocalTransactionRepository and
 * ITenderTypeRepository and passes itself to the repository. As the first, it counts recovery
 * callbacks; as the second, it supplies a cash tender type whose Id is T- plus the store id.
 * Transaction builds the same sample for each test: sale lines of 2 × 2.5 and 0 × 1.2 (gross 5)
 * and one tender line of 4, on terminal P0002 in store S0002 with staff 101.
 */
using System.Collections.Generic;
using System.Linq;
using MelriVik.Omni.Domain.DataModel.Base.Base;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using MelriVik.Omni.Domain.DataModel.Base.Retail;
using MelriVik.Omni.Domain.DataModel.Base.Setup;
using MelriVik.Omni.Domain.DataModel.Loyalty.Members;
using MelriVik.Omni.Domain.DataModel.Loyalty.Members.SpecialCase;
using MelriVik.Omni.Domain.DataModel.Pos.Payments;
using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions;
using MelriVik.Omni.Domain.Services.Pos.TenderTypes;
using MelriVik.Omni.Domain.Services.Pos.Transactions;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Transactions;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("service")]
public class TransactionTests : ILocalTransactionRepository, ITenderTypeRepository
{
    private readonly ServiceFixture fixture;
    private readonly TransactionRepository repository = new TransactionRepository();
    /// <summary>
    /// Counts RecoverRetailTransaction callbacks; xUnit creates a new class instance for each test,
    /// so the count starts at zero in every test.
    /// </summary>
    private int recovered;

    public TransactionTests(ServiceFixture fixture)
    {
        this.fixture = fixture;
    }

    void ILocalTransactionRepository.RecoverRetailTransaction(RetailTransaction retailTransaction) => recovered++;

    /// <summary>
    /// Prefixing the store id lets a test see which store the repository asked for when it filled
    /// an empty tender type.
    /// </summary>
    TenderType ITenderTypeRepository.GetTenderType(TenderTypeFunction function, bool foreignCurrency, string storeId, bool defaultType) =>
        new TenderType { Id = "T-" + storeId, Name = TenderTypeName.Cash, Function = function };

    /// <summary>
    /// Picks the latest request for the named operation rather than the latest request overall, so
    /// that other requests made by the same call do not hide the one under test.
    /// </summary>
    private JObject LastRequest(string operation) => fixture.Service.Requests.Last(r => r.Operation == operation).Parameters;

    private static RetailTransaction Transaction(string id) => new RetailTransaction
    {
        Id = id,
        ReceiptNumber = "R-" + id,
        Terminal = new Terminal { Id = "P0002", Store = new Store { Id = "S0002" }, Staff = new Staff { Id = "101" } },
        SaleLines = { new SaleLine { ItemId = "40020", Price = 2.5M, Quantity = 2 }, new SaleLine { ItemId = "40050", Price = 1.2M, Quantity = 0 } },
        TenderLines = { new PaymentLine { Payment = { Amount = new Money { Value = 4M } } } },
    };

    [Fact]
    public void CalculationAndRefundSetTenderLinesAsideAndKeepLocalState()
    {
        var local = Transaction("CALC-1");
        // Local-only state that must survive the service round trip along with Id and
        // ReceiptNumber.
        local.CouldHaveLostPaymentData = true;

        var calculated = repository.RetailTransactionCalc(local, this).Transaction;

        // Tender lines are stripped from what is sent, yet the result keeps the one local tender
        // line, so a payment of 4 against a gross of 5 leaves a balance of 1.
        Assert.Empty(LastRequest("TransactionCalc")["retailTransaction"]["TenderLines"]);
        Assert.Equal(("CALC-1", "R-CALC-1", true, 1), (calculated.Id, calculated.ReceiptNumber, calculated.CouldHaveLostPaymentData, calculated.TenderLines.Count));
        Assert.Equal((5M, 4M, 1M), (calculated.GrossAmount, calculated.PaymentAmount, calculated.BalanceAmount));
        // Calculation hands the transaction to RecoverRetailTransaction exactly once.
        Assert.Equal(1, recovered);

        var refund = repository.CalculateRefundTransaction(Transaction("REFUND-1"), this).Transaction;

        Assert.Empty(LastRequest("TransactionRefund")["retailTransaction"]["TenderLines"]);
        // A refund comes back with a negative gross of -5 while the local tender line of 4 is
        // still kept.
        Assert.Equal((-5M, 4M, 1), (refund.GrossAmount, refund.PaymentAmount, refund.TenderLines.Count));
    }

    [Fact]
    public void PostingVoidsZeroQuantityLinesFillsEmptyTenderTypesAndIsReadBackByReceiptNumber()
    {
        var posted = repository.TransactionPostPreCalc(Transaction("POST-1"), this, this).Transaction;

        var sent = LastRequest("TransactionPostPreCalc")["retailTransaction"];
        // The zero-quantity line is sent with Voided true and the quantity-2 line with Voided
        // false.
        Assert.Equal(new[] { false, true }, sent["SaleLines"].Select(l => (bool)l["Voided"]));
        // The tender line had no tender type, so one was taken from this class for store S0002.
        // Its payment is also stamped with the transaction's store, terminal and staff ids.
        Assert.Equal("T-S0002", (string)sent["TenderLines"][0]["Payment"]["TenderType"]["Id"]);
        Assert.Equal(("S0002", "P0002", "101"), ((string)sent["TenderLines"][0]["Payment"]["StoreId"], (string)sent["TenderLines"][0]["Payment"]["TerminalId"], (string)sent["TenderLines"][0]["Payment"]["StaffId"]));
        Assert.Equal(5M, posted.GrossAmount);

        // After posting, the transaction must be found by its receipt number, R-POST-2.
        repository.PostRetailTransaction(Transaction("POST-2"), this);

        Assert.Equal("POST-2", repository.GetTransactionByReceiptNumber("S0002", "P0002", "R-POST-2").Id);
    }

    [Fact]
    public void AnUnknownLocalContactIsReloadedAndAKnownOneKept()
    {
        var unknown = Transaction("CONTACT-1");
        // An UnknownMemberContact is replaced by the service's contact for that id, while a
        // MemberContact keeps its local name even though its id is the same.
        unknown.LoyaltyContact = new UnknownMemberContact { Id = "10022" };
        var known = Transaction("CONTACT-2");
        known.LoyaltyContact = new MemberContact { Id = "10022", Name = "Local name" };

        Assert.Equal("Ben Smith", repository.RetailTransactionCalc(unknown, this).Transaction.LoyaltyContact.Name);
        Assert.Equal("Local name", repository.RetailTransactionCalc(known, this).Transaction.LoyaltyContact.Name);
    }

    [Fact]
    public void SuspendedTransactionsAreListedAndResumedWithTrimmedIdAndReloadedCustomerOrContact()
    {
        var withCustomer = Transaction("SUSP-1");
        withCustomer.Customer = new Customer { Id = "C0001" };
        var withContact = Transaction("SUSP-2");
        withContact.LoyaltyContact = new MemberContact { Id = "10021" };
        // Suspending under two identifiers lists both for store S0002. Resuming each one removes
        // it, so the list is empty at the end.
        repository.SuspendRetailTransaction(withCustomer, "table 1");
        repository.SuspendRetailTransaction(withContact, "table 2");

        Assert.Equal(new[] { "table 1", "table 2" }, repository.GetAllSuspendedTransactions("S0002").Select(s => s.Identifier));

        // Resuming by id returns the transaction with Id SUSP-1, its customer reloaded with the
        // service's name, and a gross of 5 again.
        var resumed = repository.GetSuspendedRetailTransaction("SUSP-1", this);
        Assert.Equal(("SUSP-1", "Cronus Ltd.", 5M), (resumed.Id, resumed.Customer.Name, resumed.GrossAmount));
        Assert.Equal("Anna Jones", repository.GetSuspendedRetailTransaction("SUSP-2", this).LoyaltyContact.Name);
        Assert.Empty(repository.GetAllSuspendedTransactions("S0002"));
    }

    [Fact]
    public void ReportsAndPrintBuffersTakeTheStoreLogoThenThePrintJobsMediaLogo()
    {
        // The final true is sent as IsXReport. The report starts with the store logo image,
        // followed by a high-font title line and a text line.
        var report = repository.PrintXZReport("S0001", "P0001", "101", true);
        Assert.Equal(new[] { PrintLineType.Image, PrintLineType.Text, PrintLineType.Text }, report.Select(l => l.LineType));
        Assert.Equal((FontSize.High, "X REPORT"), (report[1].FontSize, report[1].Text));
        Assert.StartsWith("Qk1m", report[0].Base64Image);
        Assert.True((bool)LastRequest("EodReport")["request"]["IsXReport"]);

        // Print job T1 makes the repository fetch media M1, and that image replaces the store logo
        // at the top of both of the job's two buffers. The third line of the first buffer is a
        // CODE128 barcode.
        var job = repository.PrintBuffer("S0001", "P0001", "T1");
        Assert.Equal("M1", (string)LastRequest("ImageGetByMediaId")["id"]);
        var mediaLogo = job[0][0].Base64Image;
        Assert.NotEqual(report[0].Base64Image, mediaLogo);
        Assert.Equal(2, job.Count);
        Assert.Equal(mediaLogo, job[1][0].Base64Image);
        Assert.Equal((PrintLineType.Barcode, BarcodeSystem.CODE128, 2), (job[0][2].LineType, job[0][2].BarcodeSystem, job[0][2].BarcodeCharacterPosition));

        // Jobs T2 and T3 each yield a single buffer that keeps the store logo.
        var raw = Assert.Single(repository.PrintBuffer("S0001", "P0001", "T2"));
        Assert.Equal(new[] { PrintLineType.Image, PrintLineType.Text, PrintLineType.LineFeed }, raw.Select(l => l.LineType));
        Assert.Equal(report[0].Base64Image, raw[0].Base64Image);
        Assert.Equal(report[0].Base64Image, Assert.Single(repository.PrintBuffer("S0001", "P0001", "T3"))[0].Base64Image);
    }

    /// <summary>
    /// Each row maps a tender function, an authorization status, a transaction type and the
    /// customer and merchant copy flags to the receipt code, print status, tender transaction type
    /// and EFT status number sent to PrintTender. The flags follow one pattern: both give
    /// PrintBoth, customer alone PrintCustomer, merchant alone PrintMerchant, and neither
    /// DoNotPrint.
    /// </summary>
    [Theory]
    [InlineData(TenderTypeFunction.Tender, AuthorizationStatus.Declined, PaymentTransactionType.Refund, true, true, "PrintBoth", "Ok", "Payment", 2)]
    [InlineData(TenderTypeFunction.EFT, AuthorizationStatus.NoHostReply, PaymentTransactionType.Refund, true, false, "PrintCustomer", "Ok", "Refund", 4)]
    [InlineData(TenderTypeFunction.EFT, AuthorizationStatus.Declined, PaymentTransactionType.Void, false, true, "PrintMerchant", "Declined", "Void", 2)]
    [InlineData(TenderTypeFunction.EFT, AuthorizationStatus.VoidSucceeded, PaymentTransactionType.Payment, false, false, "DoNotPrint", "Unknown", "Payment", 99)]
    [InlineData(TenderTypeFunction.Voucher, AuthorizationStatus.Error, PaymentTransactionType.Void, false, false, "DoNotPrint", "Unknown", "Payment", 3)]
    public void TenderReceiptsMapCopiesStatusAndType(TenderTypeFunction function, AuthorizationStatus status, PaymentTransactionType type, bool customer, bool merchant, string code, string printStatus, string transactionType, int eftStatus)
    {
        var line = new PaymentLine { Payment = { TenderType = { Function = function }, AuthorizationStatus = status, TransactionType = type, Amount = new Money { Value = 4M, Currency = new Currency { Id = "EUR" } }, TransactionId = "TX9" } };

        Assert.Equal("Tender receipt TX9 printed", repository.PrintTenderReceipt(line, false, customer, merchant));

        var request = LastRequest("PrintTender")["request"];
        Assert.Equal((code, printStatus, transactionType, eftStatus), (
            ((PrintPaymentReceiptCode)(int)request["PrintPaymentReceiptCode"]).ToString(),
            ((PrintTenderStatus)(int)request["PrintTenderStatus"]).ToString(),
            ((TenderTransactionType)(int)request["TransactionType"]).ToString(),
            (int)request["TenderLine"]["EFTAuthStatus"]));
    }

    [Fact]
    public void ReceiptsSettlementsShiftsAndEmailsGoToTheService()
    {
        Assert.Equal("Receipt 000000001 printed", repository.PrintReceipt("S0001", "P0001", "000000001", true, false));
        repository.PrintSettlement("S0001", "P0001", "101", new Dictionary<string, string> { ["Batch"] = "7", ["Total"] = "42.50" });
        // The settlement dictionary is sent as a ReceiptInfo list of Key and Value pairs, in
        // insertion order.
        Assert.Equal(new[] { "Batch=7", "Total=42.50" }, LastRequest("PrintSettlement")["request"]["ReceiptInfo"].Select(i => $"{i["Key"]}={i["Value"]}"));

        // The bool argument chooses the shift action: true is sent as Fill and false as Drop.
        Assert.True(repository.ShiftChange("S0001", "P0001", "101", 100M, true, TenderTypeName.Cash));
        Assert.Equal((int)ShiftAction.Fill, (int)LastRequest("ShiftEntry")["request"]["ShiftAction"]);
        repository.ShiftChange("S0001", "P0001", "101", 50M, false, TenderTypeName.Cash);
        Assert.Equal((int)ShiftAction.Drop, (int)LastRequest("ShiftEntry")["request"]["ShiftAction"]);

        Assert.True(repository.EmailReceipt("S0001", "P0001", "TX-1", "anna@example.com"));
    }
}
