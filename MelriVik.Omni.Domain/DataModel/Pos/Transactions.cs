/*
 * Models a retail transaction and the requests and print data around it. A RetailTransaction holds
 * sale lines and tender lines and derives its gross, paid and balance totals in Calculate. Voiding
 * a sale line only flags it, and Calculate leaves flagged lines out. The remaining types are
 * requests for the service's receipt, report, shift and tender printing, plus the print buffer
 * lines and print job that PrintLine.ConvertNavToBaseReceipt turns into receipts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriVik.Omni.Domain.DataModel.Base.Retail;
using MelriVik.Omni.Domain.DataModel.Base.Setup;
using MelriVik.Omni.Domain.DataModel.Loyalty.Members;
using MelriVik.Omni.Domain.DataModel.Pos.Payments;
using MelriVik.Omni.Domain.DataModel.Pos.Replication;
using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;

namespace MelriVik.Omni.Domain.DataModel.Pos.Transactions
{
    public class SaleLine
    {
        public string ItemId { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public bool Voided { get; set; }

        /// <summary>
        /// Only sets the flag: the line stays in SaleLines, and Calculate skips it when summing.
        /// </summary>
        public void Void()
        {
            Voided = true;
        }
    }

    public class RetailTransaction
    {
        public string Id { get; set; }
        public string ReceiptNumber { get; set; }
        public Terminal Terminal { get; set; }
        public DateTime BeginDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public bool CouldHaveLostPaymentData { get; set; }
        public bool ReturnNextSaleLine { get; set; }
        public Customer Customer { get; set; }
        /// <summary>
        /// Typed as MemberContact, so it may hold an UnknownMemberContact.
        /// </summary>
        public MemberContact LoyaltyContact { get; set; }
        public List<SaleLine> SaleLines { get; set; } = new List<SaleLine>();
        public List<PaymentLine> TenderLines { get; set; } = new List<PaymentLine>();
        public decimal GrossAmount { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal BalanceAmount { get; set; }

        /// <summary>
        /// Totals: the gross amount of the sale lines not voided, what the tender lines pay, and the balance left.
        /// </summary>
        public void Calculate()
        {
            // Worked example: lines of 2 at 3.50 and 1 at 4.00, with the second voided, give 7.00;
            // a null SaleLines list gives 0.
            GrossAmount = (SaleLines ?? new List<SaleLine>()).Where(line => !line.Voided).Sum(line => line.Price * line.Quantity);
            // A tender line whose Payment.Amount is null adds 0.
            PaymentAmount = TenderLines.Sum(line => line.Payment.Amount?.Value ?? 0M);
            // Negative when payments exceed the gross: a gross of 10.00 with 12.00 paid leaves
            // -2.00.
            BalanceAmount = GrossAmount - PaymentAmount;
        }
    }

    public class RetailTransactionActionResult
    {
        public RetailTransaction Transaction { get; set; }
    }

    public class SuspendedTransaction
    {
        public string Id { get; set; }
        public string StoreId { get; set; }
        public string Identifier { get; set; }
        public decimal Amount { get; set; }
    }

    public class PrinterRequest
    {
        public string StoreNo { get; set; }
        public string TerminalNo { get; set; }
        public string TransactionNo { get; set; }
    }

    public class EodReportRequest
    {
        public string StoreNo { get; set; }
        public string TerminalNo { get; set; }
        public string StaffId { get; set; }
        public bool IsXReport { get; set; }
    }

    /// <summary>
    /// One print buffer line of an end-of-day report.
    /// </summary>
    public class EodReportRepsonse
    {
        public string Text { get; set; }
        public int LineType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BCPos { get; set; }
        public string BCType { get; set; }
        public int BufferIndex { get; set; }
        /// <summary>
        /// Same fields as NavPrintBuffer, but named HostId, ProfileId and PrintedLineNo where that
        /// class has HostID, ProfileID and LineNo.
        /// </summary>
        public string HostId { get; set; }
        public int PrintedLineNo { get; set; }
        public int PageNo { get; set; }
        public string ProfileId { get; set; }
        public int StationNo { get; set; }
        public string TransactionNo { get; set; }
        public int TransactionType { get; set; }
    }

    /// <summary>
    /// A print buffer line: the report line's fields, and whether it prints on the back.
    /// </summary>
    public class PrintBufferResponse : EodReportRepsonse
    {
        /// <summary>
        /// An int here, where NavPrintBuffer.SetBackPrinting is a bool, so copying between the two
        /// needs a conversion.
        /// </summary>
        public int SetBackPrinting { get; set; }
    }

    public enum ShiftAction
    {
        Fill,
        Drop,
    }

    public class ShiftRequest
    {
        public string StoreNo { get; set; }
        public string TerminalNo { get; set; }
        public string StaffId { get; set; }
        public decimal Amount { get; set; }
        public ShiftAction ShiftAction { get; set; }
        public TenderTypeName TenderTypeId { get; set; }
    }

    /// <summary>
    /// Four members, one for each pairing of the customer and merchant copy flags that
    /// IRemoteTransactionRepository's receipt print calls take as two bools.
    /// </summary>
    public enum PrintPaymentReceiptCode
    {
        DoNotPrint,
        PrintCustomer,
        PrintMerchant,
        PrintBoth,
    }

    public enum PrintTenderStatus
    {
        Unknown,
        Ok,
        Error,
        Declined,
    }

    /// <summary>
    /// Same members in the same order as PaymentTransactionType, so a cast between the two keeps
    /// Payment, Refund and Void.
    /// </summary>
    public enum TenderTransactionType
    {
        Payment,
        Refund,
        Void,
    }

    public class PrintTenderRequest
    {
        public string StoreId { get; set; }
        public string TerminalId { get; set; }
        public string StaffId { get; set; }
        public PrintMethod PrintMethod { get; set; }
        public bool PrintAsCopy { get; set; }
        public PrintPaymentReceiptCode PrintPaymentReceiptCode { get; set; }
        public PrintTenderStatus PrintTenderStatus { get; set; }
        public TenderTransactionType TransactionType { get; set; }
        public TenderLine TenderLine { get; set; }
    }
}

namespace MelriVik.Omni.Domain.DataModel.Pos.Transactions.Serialization
{
    /// <summary>
    /// A print buffer line as the service's print job holds it.
    /// </summary>
    public class NavPrintBuffer
    {
        public string Text { get; set; }
        /// <summary>
        /// Read by PrintLine.ConvertNavToBaseReceipt: a value outside 0 to 3, the PrintLineType
        /// range, makes a text line.
        /// </summary>
        public int LineType { get; set; }
        public int Width { get; set; }
        /// <summary>
        /// A Height of 2 or more becomes FontSize.High in the conversion; Width is not read there.
        /// </summary>
        public int Height { get; set; }
        public int BCPos { get; set; }
        /// <summary>
        /// Parsed into BarcodeSystem without regard to case. Text that does not parse, such as
        /// "EAN-13", leaves CODE128, the enum's first member.
        /// </summary>
        public string BCType { get; set; }
        public int BufferIndex { get; set; }
        public string HostID { get; set; }
        public int LineNo { get; set; }
        /// <summary>
        /// Lines are grouped into receipts by PageNo, with each distinct value giving one receipt.
        /// </summary>
        public int PageNo { get; set; }
        public string ProfileID { get; set; }
        public bool SetBackPrinting { get; set; }
        public int StationNo { get; set; }
        public string TransactionNo { get; set; }
        public int TransactionType { get; set; }
    }

    public class NavPrinterSettings
    {
        /// <summary>The logo, naming its media id in braces, e.g. "{LOGO1}".</summary>
        public string Logo { get; set; }
    }

    public class NavPrintJob
    {
        /// <summary>
        /// Both start non-null for a job built in code.
        /// </summary>
        public List<NavPrintBuffer> PrintBuffer { get; set; } = new List<NavPrintBuffer>();
        public NavPrinterSettings PrinterSettings { get; set; } = new NavPrinterSettings();
    }
}
