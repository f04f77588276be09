/*
 * Prints receipts through the SDK's printer utility. PrintAsync turns the buffered receipt lines
 * into a single page, one page line per ReceiptLine, and prints it on a thread-pool task. Any
 * failure while building or printing is logged and reported as a false result instead of an
 * exception. Text size and weight are mapped to the SDK's numeric font values.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.SmartPOS
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using EU.Nets.Lab.Smartpos.Sdk.Utility.Printer;

    internal class PrinterService : IPrinterService, IReceiptPrinting
    {
        public event PrintingStatus PrintingEvent
        {
            add { }
            remove { }
        }

        public Task<bool> PrintAsync(List<ReceiptLine> printBuffer)
        {
            // Exceptions inside the task, including one from a null buffer, are caught there, so
            // the returned task completes with false rather than faulting.
            return Task.Run(() => {
                try
                {
                    Page receipt = CreateReceipt(printBuffer);
                    PrintReceipt(receipt);
                    return true;
                }
                catch (System.Exception ex)
                {
                    PluginLogger.Log(LoggingLevel.Error, "Print failed: " + ex);
                    return false;
                }
            });
        }

        internal void PrintReceipt(Page receipt)
        {
            // A new printer object is made for each receipt and freed after printing, even when
            // printing fails.
            PrinterUtility printer = new PrinterUtility();
            try
            {
                printer.AddPage(receipt);
                printer.Print(true);
            }
            finally
            {
                printer.Free();
            }
        }

        private static Page CreateReceipt(List<ReceiptLine> printBuffer)
        {
            Page receiptPage = new Page();
            // Lines keep buffer order; an empty buffer yields a page with no lines.
            foreach (ReceiptLine line in printBuffer)
            {
                receiptPage.Lines.Add(CreateLine(line));
            }
            return receiptPage;
        }

        private static Line CreateLine(ReceiptLine receiptLine)
        {
            // Null or empty text becomes a blank line instead of an empty text line.
            if (string.IsNullOrEmpty(receiptLine.Line))
            {
                return new Empty(24);
            }

            return new Left(receiptLine.Line, GetFontSize(receiptLine.TextSize), 128, GetTextWeight(receiptLine.TextWeight));
        }

        private static int GetFontSize(TextSize textSize)
        {
            // Any TextSize without its own case falls back to 24, the same value used for blank
            // lines.
            switch (textSize)
            {
                case TextSize.Large:
                    return 40;
                case TextSize.XL:
                    return 48;
                case TextSize.Small:
                    return 18;
                default:
                    return 24;
            }
        }

        private static int GetTextWeight(TextWeight textWeight)
        {
            // Only Bold gives 1; every other weight gives 0.
            switch (textWeight)
            {
                case TextWeight.Bold:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
