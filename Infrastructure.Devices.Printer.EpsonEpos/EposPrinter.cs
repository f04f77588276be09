/*
 * Drives an Epson printer through the ePOS2 SDK by queuing commands in the SDK printer's command
 * buffer and sending them as one job. PrintReceipt clears the buffer, lets the base class queue
 * each line through the Print, PrintBitmap, PrintBarCode and PrintLineFeed overrides, then adds a
 * cut and sends. Those overrides only queue commands and never send. One SDK printer object,
 * created in the constructor, is shared by every member.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Infrastructure.Devices.Printer.Base;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using SdkPrinter = Epson.Epos2.Printer;

namespace Infrastructure.Devices.Printer.EpsonEpos
{
    /// <summary>
    /// An Epson receipt printer through the ePOS2 SDK; the subclasses give the connection target.
    /// </summary>
    public abstract class EposPrinter : PrinterBase
    {
        protected SdkPrinter printer;

        protected EposPrinter(Context context, PrinterModels printerModel, PrinterLanguages printerLanguages)
        {
            // The model and language enums go in by their integer values, so their member order in
            // PrinterBase decides what the SDK receives.
            printer = new SdkPrinter((int)printerModel, (int)printerLanguages, context);
        }

        /// <summary>
        /// Shared setup: drops an earlier connection and any commands not sent.
        /// </summary>
        public override Task<bool> Connect(string connectionString)
        {
            if (printer.Connected)
            {
                printer.Disconnect();
            }
            printer.ClearCommandBuffer();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Buffers the whole receipt, cuts and sends it; disconnects after when allowed.
        /// </summary>
        public override async Task<bool> PrintReceipt(List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig printerConfig = null)
        {
            // Emptied first so that commands queued by an earlier call that never sent are not
            // printed at the head of this receipt.
            printer.ClearCommandBuffer();
            var result = await base.PrintReceipt(receipt, allowDisconnect, printerConfig);
            // The cut and the send come after the base loop so the whole receipt goes out as one
            // job; if a line throws, neither of them runs.
            printer.AddCut();
            printer.SendData(SdkPrinter.ParamDefault);
            if (allowDisconnect)
            {
                printer.Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Font type B prints bold; Small uses the smaller font, High doubles width and height.
        /// </summary>
        public override Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            // High gives a 2 by 2 text size and anything else 1 by 1, while Small alone picks SDK
            // font 1. Example: Small with type B queues font 1, size 1 by 1, bold.
            var scale = fontSize == FontSize.High ? 2 : 1;
            printer.AddTextFont(fontSize == FontSize.Small ? 1 : 0);
            printer.AddTextSize(scale, scale);
            printer.AddTextStyle(fontType == FontType.B);
            printer.AddText(text + "\n");
            // Style, size and font go back to their defaults so the next queued line, including
            // one from Print(string), does not inherit them.
            printer.AddTextStyle(false);
            printer.AddTextSize(1, 1);
            printer.AddTextFont(0);
            return Task.FromResult(true);
        }

        public override Task<bool> Print(string text)
        {
            printer.AddText(text + "\n");
            return Task.FromResult(true);
        }

        public override Task<bool> PrintBitmap(Bitmap bitmap)
        {
            printer.AddImage(bitmap);
            return Task.FromResult(true);
        }

        /// <summary>
        /// 1D barcodes only; characterPosition is where the readable text goes (0 none, 1 above, 2 below, 3 both).
        /// </summary>
        public override Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition)
        {
            int type;
            switch (barcodeSystem)
            {
                case BarcodeSystem.CODE128:
                    type = SdkPrinter.BarcodeCode128;
                    break;
                case BarcodeSystem.EAN13:
                case BarcodeSystem.JAN13:
                    type = SdkPrinter.BarcodeEan13;
                    break;
                case BarcodeSystem.CODE39:
                    type = SdkPrinter.BarcodeCode39;
                    break;
                case BarcodeSystem.UPCA:
                    type = SdkPrinter.BarcodeUpcA;
                    break;
                case BarcodeSystem.UPCE:
                    type = SdkPrinter.BarcodeUpcE;
                    break;
                case BarcodeSystem.ITF14:
                case BarcodeSystem.ITF16:
                    type = SdkPrinter.BarcodeItf;
                    break;
                // DATAMATRIX, QRCODE and PDF417 land here. Nothing is queued and false comes back,
                // which PrinterBase.PrintReceipt does not check, so the line is left out of the
                // receipt.
                default:
                    return Task.FromResult(false);
            }
            // The SDK takes characterPosition before width and height, an order different from
            // this method's parameters.
            printer.AddBarcode(data, type, characterPosition, width, height);
            return Task.FromResult(true);
        }

        public override Task<bool> PrintLineFeed()
        {
            printer.AddFeedLine(1);
            return Task.FromResult(true);
        }

        public override Task<bool> IsConnected()
        {
            return Task.FromResult(printer.Connected);
        }
    }
}
