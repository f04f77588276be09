/*
 * Prints a receipt as a sequence of PrintLine objects. The base walks the list in order and awaits
 * each line before the next, sending it to the bitmap, barcode, line-feed or text member chosen by
 * its LineType. Subclasses supply the connection and those per-line members, while
 * LoadImageToPrinter and UsesPrinterWidth default to reporting no support.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using MelriVik.Omni.Domain.DataModel.Base.Printer;

namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterConnectionTypes
    {
        Bluetooth,
        Internet,
    }

    /// <summary>
    /// Member order fixes the values EposPrinter casts to int for the SDK, from TM_M30 as 0 to
    /// TM_P20 as 3, so inserting or reordering members changes the model the SDK is given.
    /// </summary>
    public enum PrinterModels
    {
        TM_M30,
        TM_T20,
        TM_T88,
        TM_P20,
    }

    /// <summary>
    /// Cast to int for the SDK in the same way, so Ank is 0 and the member order must be kept.
    /// </summary>
    public enum PrinterLanguages
    {
        Ank,
        Japanese,
        Chinese,
    }

    /// <summary>
    /// A receipt printer: PrintReceipt walks the lines and hands each to the printer's own members.
    /// </summary>
    public abstract class PrinterBase
    {
        public abstract PrinterConnectionTypes ConnectionType { get; }

        public virtual bool UsesPrinterWidth => false;

        public abstract Task<bool> Connect(string connectionString);

        public virtual async Task<bool> PrintReceipt(List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig printerConfig = null)
        {
            foreach (var line in receipt)
            {
                switch (line.LineType)
                {
                    case PrintLineType.Image:
                        // An image line with no image, or the "0" placeholder, prints nothing.
                        if (!string.IsNullOrEmpty(line.Base64Image) && line.Base64Image != "0")
                        {
                            // Convert.FromBase64String throws FormatException on text that is not
                            // Base64, which stops the loop and leaves the remaining lines
                            // unprinted.
                            var bytes = Convert.FromBase64String(line.Base64Image);
                            await PrintBitmap(BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
                        }
                        break;
                    case PrintLineType.Barcode:
                        await PrintBarCode(line.Text, line.BarcodeSystem, line.BarcodeWidth, line.BarcodeHeight, line.BarcodeCharacterPosition);
                        break;
                    case PrintLineType.LineFeed:
                        await PrintLineFeed();
                        break;
                    // Text lines and any other line type land here. A member's false result is not
                    // checked, so the loop goes on and the method returns true once every line is
                    // handed on.
                    default:
                        await Print(printerConfig, line.Text, line.FontType, line.FontSize);
                        break;
                }
            }
            return true;
        }

        public abstract Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize);

        public abstract Task<bool> Print(string text);

        public abstract Task<bool> PrintBitmap(Bitmap bitmap);

        public abstract Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition);

        public abstract Task<bool> PrintLineFeed();

        /// <summary>
        /// Stores an image in the printer's memory under keyCode; false where the printer has none.
        /// </summary>
        public virtual Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode)
        {
            return Task.FromResult(false);
        }

        public abstract Task<bool> IsConnected();
    }
}
