// Small working replacement for the Nets SmartPOS SDK (outside code): the payloads, the LegacyClient's
// intents and result extraction, and the terminal printer utility, which prints pages of lines as text
// to its Output (standard output by default).
using System.Collections.Generic;
using System.IO;
using Android.Content;
using EU.Nets.Lab.Smartpos.Sdk.Payload;

namespace EU.Nets.Lab.Smartpos.Sdk.Payload
{
    public interface ITransactionPayload
    {
        /// <summary>In minor units, e.g. 1250 for 12.50.</summary>
        long Amount { get; }
        string Currency { get; }
        string Reference { get; }
    }

    public abstract class TransactionData : ITransactionPayload
    {
        public long Amount { get; set; }
        public string Currency { get; set; }
        public string Reference { get; set; }

        public override string ToString() => $"{GetType().Name} {Reference}: {Amount} {Currency}";
    }

    public class PaymentData : TransactionData
    {
    }

    public class RefundData : TransactionData
    {
    }

    /// <summary>Asks the payment app for its last transaction.</summary>
    public class TransactionStatusRequest
    {
    }

    public interface IResultPayload : ITransactionPayload
    {
        bool Approved { get; }
        string TransactionId { get; }
        string AuthorizationCode { get; }
        string MaskedPan { get; }
        List<string> Receipt { get; }
    }

    public abstract class TransactionResult : TransactionData, IResultPayload
    {
        public bool Approved { get; set; }
        public string TransactionId { get; set; }
        public string AuthorizationCode { get; set; }
        public string MaskedPan { get; set; }
        public List<string> Receipt { get; set; } = new List<string>();

        public override string ToString() => $"{base.ToString()} {(Approved ? "approved" : "declined")} {TransactionId}";
    }

    public class PaymentResult : TransactionResult
    {
    }

    public class RefundResult : TransactionResult
    {
    }
}

namespace EU.Nets.Lab.Smartpos.Sdk.Client
{
    public static class LegacyClient
    {
        public const int ResultOk = -1;
        public const string PaymentAction = "eu.nets.lab.smartpos.sdk.PAYMENT";
        public const string RefundAction = "eu.nets.lab.smartpos.sdk.REFUND";
        public const string StatusAction = "eu.nets.lab.smartpos.sdk.TRANSACTION_STATUS";
        public const string RequestExtra = "eu.nets.lab.smartpos.sdk.REQUEST_EXTRA";
        public const string PaymentResultExtra = "eu.nets.lab.smartpos.sdk.PAYMENT_RESULT_EXTRA";
        public const string RefundResultExtra = "eu.nets.lab.smartpos.sdk.REFUND_RESULT_EXTRA";
        public const string ReversalResultExtra = "eu.nets.lab.smartpos.sdk.REVERSAL_RESULT";
        public const string StatusResultExtra = "eu.nets.lab.smartpos.sdk.TRANSACTION_STATUS_RESULT";

        public static Intent PaymentIntent(PaymentData data) => new Intent(PaymentAction).PutExtra(RequestExtra, data);

        public static Intent RefundIntent(RefundData data) => new Intent(RefundAction).PutExtra(RequestExtra, data);

        public static Intent StatusIntent(TransactionStatusRequest request) => new Intent(StatusAction).PutExtra(RequestExtra, request);

        /// <summary>Null unless the app finished with ResultOk; the result takes the request's reference where it has none.</summary>
        public static PaymentResult ExtractPaymentResult(Intent intent, int resultCode, PaymentData original)
        {
            return WithReference(Extract(intent, resultCode, PaymentResultExtra) as PaymentResult, original);
        }

        /// <summary>A refund or reversal result, as ExtractPaymentResult.</summary>
        public static RefundResult ExtractRefundResult(Intent intent, int resultCode, RefundData original)
        {
            return WithReference((Extract(intent, resultCode, RefundResultExtra) ?? Extract(intent, resultCode, ReversalResultExtra)) as RefundResult, original);
        }

        public static IResultPayload ExtractStatusResult(Intent intent, int resultCode)
        {
            return Extract(intent, resultCode, StatusResultExtra) as IResultPayload;
        }

        private static object Extract(Intent intent, int resultCode, string key)
        {
            return resultCode == ResultOk ? intent.Extras.Get(key) : null;
        }

        private static T WithReference<T>(T result, TransactionData original) where T : TransactionResult
        {
            if (result != null && result.Reference == null)
            {
                result.Reference = original?.Reference;
            }
            return result;
        }
    }
}

namespace EU.Nets.Lab.Smartpos.Sdk.Utility.Printer
{
    public abstract class Line
    {
        public abstract string Text { get; }
    }

    public class Empty : Line
    {
        /// <summary>A blank line; its height in dots is not shown.</summary>
        public Empty(int height)
        {
        }

        public override string Text => "";
    }

    /// <summary>Left-aligned text in a font size (24 normal) and weight (1 bold), cut at maxLength characters.</summary>
    public class Left : Line
    {
        private readonly string text;
        private readonly int maxLength;

        public Left(string text, int fontSize, int maxLength, int weight)
        {
            this.text = text;
            this.maxLength = maxLength;
            FontSize = fontSize;
            Weight = weight;
        }

        public int FontSize { get; }
        public int Weight { get; }
        public override string Text => $"[{FontSize}{(Weight == 1 ? " bold" : "")}] {(text.Length > maxLength ? text.Substring(0, maxLength) : text)}";
    }

    public class Page
    {
        public List<Line> Lines { get; } = new List<Line>();
    }

    public class PrinterUtility
    {
        public static TextWriter Output { get; set; } = System.Console.Out;

        private List<Page> pages = new List<Page>();

        public void AddPage(Page page)
        {
            pages.Add(page);
        }

        /// <summary>Prints the pages added, a cut after each when cutPaper.</summary>
        public void Print(bool cutPaper)
        {
            foreach (var page in pages)
            {
                page.Lines.ForEach(line => Output.WriteLine(line.Text));
                if (cutPaper)
                {
                    Output.WriteLine("--- cut ---");
                }
            }
        }

        public void Free()
        {
            pages = null;
        }
    }
}
