using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using Stubs.Servers;
using Xunit;

public class ZebraPrinterTests
{
    /// <summary>
    /// ZPL label for the line feed that Print always appends; received output is expected to end
    /// with it.
    /// </summary>
    private const string LineFeed = "^XA^POI^LL80^FO1,10^AD,N^FD   ^FS^XZ";

    private static async Task<string> Print(PrinterDevice device, int paperMillimeters, PrinterConfig config, params PrintLine[] lines)
    {
        var printer = new Infrastructure.Devices.Printer.LinkOS.Internet.Printer(paperMillimeters);
        await printer.Connect($"127.0.0.1:{device.Port}");
        var all = new List<PrintLine>(lines) { new PrintLine { LineType = PrintLineType.LineFeed } };
        Assert.True(await printer.PrintReceipt(all, true, config));
        // The driver closes the connection itself once printing is done.
        Assert.False(await printer.IsConnected());
        return EpsonPrinterTests.Received(device, LineFeed);
    }

    private static PrintLine Text(string text, FontType type, FontSize size) => new PrintLine { Text = text, FontType = type, FontSize = size };

    /// <summary>A black 24-bit BMP of the given size, in Base64.</summary>
    private static string BlackBmp(int width, int height)
    {
        // BMP rows are padded to a multiple of four bytes: width 16 gives 48 bytes, width 8 gives
        // 24, and width 1 gives 3 rounded up to 4.
        var rowBytes = (width * 3 + 3) / 4 * 4;
        // The 54 header bytes come before the pixel data, which is left all zero, so every pixel
        // is black.
        var bmp = new byte[54 + rowBytes * height];
        bmp[0] = (byte)'B';
        bmp[1] = (byte)'M';
        // The standard BMP fields follow: file size at offset 2, pixel-data offset at 10,
        // info-header size 40 at 14, then width, height, one plane and 24 bits per pixel.
        // Compression and the remaining fields stay zero.
        BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
        BitConverter.GetBytes(54).CopyTo(bmp, 10);
        BitConverter.GetBytes(40).CopyTo(bmp, 14);
        BitConverter.GetBytes(width).CopyTo(bmp, 18);
        BitConverter.GetBytes(height).CopyTo(bmp, 22);
        BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
        BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
        return Convert.ToBase64String(bmp);
    }

    [Fact]
    public async Task PrintsReceiptAsZplLabelsOnTheWidthReadFromTheResolution()
    {
        using var device = new PrinterDevice(0, TextWriter.Null);
        var received = await Print(device, 72, null,
            new PrintLine { LineType = PrintLineType.Image, Base64Image = BlackBmp(16, 2) },
            Text("Big", FontType.A, FontSize.High),
            Text("Bold", FontType.B, FontSize.Normal),
            new PrintLine { LineType = PrintLineType.Barcode, Text = "0001000123", BarcodeSystem = BarcodeSystem.CODE128, BarcodeWidth = 2, BarcodeHeight = 60 });

        Assert.StartsWith("~HI", received);
        // A 16×2 image becomes a 2-dot label whose graphic is 4 bytes, 2 per row, all set, centred
        // on 576-dot paper at (576 − 16) / 2 = 280.
        Assert.Contains("^XA^POI^LL2^FO0,0^XZ^XA^FO280,0^GFA,4,4,2,FFFFFFFF^FS^XZ", received);
        Assert.Contains("^XA^POI^CI28^LL40^FO1,10^AAN,0,20^FDBig^FS^XZ", received);
        // Font type B is sent twice, the second copy shifted one dot right and one dot down, which
        // makes the text print bold.
        Assert.Contains("^XA^POI^LL30^FO1,10^AAN,15,12^FDBold^FS^FO2,11^AAN,15,12^FDBold^FS^XZ", received);
        Assert.Contains("^XA^POI^FO145,10^BY2,2^LL100^BCN,60,Y,N,N^FD0001000123^FS^XZ~HS", received);
        Assert.EndsWith(LineFeed, received);
    }

    /// <summary>
    /// A three-part font such as E:ARIAL.TTF;24;20 is registered as font Z and used with height 24
    /// and width 20. A two-part string like ARIAL;24 falls back to built-in font A, and without any
    /// config the built-in font changes between 72 mm and 48 mm paper.
    /// </summary>
    [Theory]
    [InlineData("E:ARIAL.TTF;24;20", 72, FontType.A, FontSize.Normal, "^XA^POI^CWZ,E:ARIAL.TTF^FS^XZ^XA^POI^CI28^LL30^FO1,10^AZN,24,20^FDx^FS^XZ")]
    [InlineData("E:ARIAL.TTF;40;40", 72, FontType.C, FontSize.High, "^XA^POI^CWZ,E:ARIAL.TTF^FS^CI28^LL40^FO1,10^AZN,40,40^FDx^FS^XZ")]
    [InlineData("E:ARIAL.TTF;30;30", 72, FontType.B, FontSize.Small, "^XA^POI^CWZ,E:ARIAL.TTF^FS^XZ^XA^POI^CI28^LL30^FO1,10^AZN,30,30^FDx^FS^FO2,11^AZN,30,30^FDx^FS^XZ")]
    [InlineData("ARIAL;24", 72, FontType.A, FontSize.Normal, "^XA^POI^CI28^LL30^FO1,10^AAN,15,12^FDx^FS^XZ")]
    [InlineData(null, 72, FontType.A, FontSize.Small, "^XA^POI^CI28^LL30^FO1,10^AAN,2,2^FDx^FS^XZ")]
    [InlineData(null, 48, FontType.A, FontSize.Normal, "^XA^POI^CI28^LL30^FO1,10^AB,N^FDx^FS^XZ")]
    [InlineData(null, 48, FontType.C, FontSize.High, "^XA^POI^CI28^LL40^FO1,10^AF,N,8,8^FDx^FS^XZ")]
    public async Task TextUsesConfiguredFontsOfThreePartsElseBuiltInFontsForThePaperWidth(string font, int paperMillimeters, FontType type, FontSize size, string expected)
    {
        using var device = new PrinterDevice(0, TextWriter.Null);
        // One font string fills the bold, normal and high settings, so whichever size the line
        // asks for uses it.
        var config = font == null ? null : new PrinterConfig { PrinterBold = font, PrinterNormal = font, PrinterHigh = font };

        Assert.Contains(expected + LineFeed, await Print(device, paperMillimeters, config, Text("x", type, size)));
    }

    [Theory]
    [InlineData(BarcodeSystem.CODE128, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123", "^FO106,10^BY1,2^LL90^BCN,50,Y,N,N")]
    [InlineData(BarcodeSystem.EAN13, "5901234123457", "^FO193,10^BY2,2^LL90^BEN,50,Y,N")]
    [InlineData(BarcodeSystem.QRCODE, "x", "^FO0,10^BY3,2^XZ")]
    public async Task BarcodesShrinkToFitAndAreCentred(BarcodeSystem system, string data, string expected)
    {
        using var device = new PrinterDevice(0, TextWriter.Null);

        var received = await Print(device, 72, null, new PrintLine { LineType = PrintLineType.Barcode, Text = data, BarcodeSystem = system, BarcodeWidth = system == BarcodeSystem.QRCODE ? 3 : 2, BarcodeHeight = 50 });

        Assert.Contains("^XA^POI" + expected, received);
    }

    [Theory]
    [InlineData(800, 400, "^XA^POI^LL288^FO0,0^XZ^XA^FO0,0^GFA,20736,20736,72,")]
    [InlineData(400, 8, "^XA^POI^LL8^FO0,0^XZ^XA^FO88,0^GFA,400,400,50,")]
    public async Task ImagesWiderThanThePaperAreScaledAndAllAreCentred(int width, int height, string expected)
    {
        using var device = new PrinterDevice(0, TextWriter.Null);

        Assert.Contains(expected, await Print(device, 72, null, new PrintLine { LineType = PrintLineType.Image, Base64Image = BlackBmp(width, height) }));
    }

    [Fact]
    public async Task LinePrintPrinterIsSwitchedToZplBeforeAnImage()
    {
        // A device reporting line_print is sent the setvar command that switches it to ZPL before
        // the image goes out; the 8×1 image is a single FF byte.
        using var device = new PrinterDevice(0, TextWriter.Null) { Language = "line_print" };

        var received = await Print(device, 72, null, new PrintLine { LineType = PrintLineType.Image, Base64Image = BlackBmp(8, 1) });

        Assert.Contains("! U1 setvar \"device.languages\" \"zpl\"\r\n", received);
        Assert.Contains("^GFA,1,1,1,FF", received);
    }

    [Theory]
    [InlineData(false, true, PrintLineType.Image, "Printer language not set. Not a ZPL printer.")]
    [InlineData(true, false, PrintLineType.Image, "Unable to print. Printer is Paper Out, Paused, Head Open")]
    [InlineData(true, false, PrintLineType.Barcode, "Error during print. Printer status: Paper Out, Paused, Head Open")]
    public async Task ALanguageThatDoesNotSwitchOrANotReadyPrinterRaises(bool switches, bool ready, PrintLineType lineType, string message)
    {
        using var device = new PrinterDevice(0, TextWriter.Null) { Language = "line_print", SwitchesToZpl = switches, Ready = ready };
        var line = new PrintLine { LineType = lineType, Base64Image = BlackBmp(8, 1), Text = "1", BarcodeSystem = BarcodeSystem.CODE128 };

        // Print's own assertions never run, because PrintReceipt raises ApplicationException
        // first.
        var error = await Assert.ThrowsAsync<ApplicationException>(() => Print(device, 72, null, line));

        Assert.Equal(message, error.Message);
    }
}
