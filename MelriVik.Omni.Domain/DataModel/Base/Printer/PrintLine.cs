using System.Collections.Generic;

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
    }
}
