using System;
using System.Collections.Generic;
using System.Linq;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions.Serialization;

namespace MelriVik.Omni.Domain.DataModel.Base.Printer
{
    public enum PrintLineType
    {
        Text,
        Barcode,
        Image,
        LineFeed,
    }

    public enum FontType
    {
        A,
        B,
        C,
    }

    public enum FontSize
    {
        Small,
        Normal,
        High,
    }

    public enum BarcodeSystem
    {
        CODE128,
        EAN13,
        DATAMATRIX,
        QRCODE,
        PDF417,
        JAN13,
        CODE39,
        UPCA,
        UPCE,
        ITF14,
        ITF16,
    }

    /// <summary>
    /// Printer fonts from the settings, each "font;height;width".
    /// </summary>
    public class PrinterConfig
    {
        public string PrinterBold { get; set; }
        public string PrinterNormal { get; set; }
        public string PrinterHigh { get; set; }
    }

    /// <summary>
    /// One line of a receipt: text in a font type and size, a barcode of Text, an image or a line feed.
    /// </summary>
    public class PrintLine
    {
        public PrintLineType LineType { get; set; }
        public string Text { get; set; }
        public FontType FontType { get; set; }
        public FontSize FontSize { get; set; }
        public string Base64Image { get; set; }
        public BarcodeSystem BarcodeSystem { get; set; }
        public int BarcodeWidth { get; set; } = 2;
        public int BarcodeHeight { get; set; } = 80;
        public int BarcodeCharacterPosition { get; set; }

        /// <summary>
        /// Turns print buffer lines into receipts, one per page. A buffer line's type is the value of
        /// its PrintLineType (any other is text), a height of 2 or more prints high, a barcode takes
        /// its system from BCType and its text position from BCPos, and an image line takes
        /// base64Logo where one is given, else its own text.
        /// </summary>
        public static List<List<PrintLine>> ConvertNavToBaseReceipt(List<NavPrintBuffer> buffer, string base64Logo)
        {
            return buffer.GroupBy(line => line.PageNo).Select(page => page.Select(line =>
            {
                var lineType = Enum.IsDefined(typeof(PrintLineType), line.LineType) ? (PrintLineType)line.LineType : PrintLineType.Text;
                Enum.TryParse(line.BCType, true, out BarcodeSystem barcodeSystem);
                return new PrintLine
                {
                    LineType = lineType,
                    Text = line.Text,
                    FontSize = line.Height >= 2 ? FontSize.High : FontSize.Normal,
                    Base64Image = lineType != PrintLineType.Image ? null : string.IsNullOrEmpty(base64Logo) ? line.Text : base64Logo,
                    BarcodeSystem = barcodeSystem,
                    BarcodeCharacterPosition = line.BCPos,
                };
            }).ToList()).ToList();
        }
    }
}
