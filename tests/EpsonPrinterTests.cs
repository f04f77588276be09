/*
 * Drives the Epson ePOS printers, Bluetooth and network, against a PrinterDevice on a loopback
 * port and checks the ESC/POS bytes it receives. The Bluetooth printer reaches the device through
 * the BLUETOOTH_DEVICES environment variable, which maps its address to a loopback host and port.
 * Each print waits in Received until the closing cut command arrives, so assertions see the whole
 * receipt. Connecting where nothing answers must give false rather than throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Infrastructure.Devices.Printer.Base;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using Stubs.Servers;
using Xunit;

public class EpsonPrinterTests
{
    // A 1x1 black PNG.
    internal const string BlackPixelPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg==";

    /// <summary>
    /// Each entry takes a different dispatch path. The text sizes and emphasis, and the barcode's
    /// width, height and text position, come back as command bytes asserted below. The image with
    /// an empty string checks that such a line sends nothing.
    /// </summary>
    private static readonly List<PrintLine> Receipt = new List<PrintLine>
    {
        new PrintLine { LineType = PrintLineType.Image, Base64Image = BlackPixelPng },
        new PrintLine { LineType = PrintLineType.Text, Text = "Big", FontSize = FontSize.High },
        new PrintLine { LineType = PrintLineType.Text, Text = "Bold", FontType = FontType.B, FontSize = FontSize.Normal },
        new PrintLine { LineType = PrintLineType.Barcode, Text = "12345", BarcodeSystem = BarcodeSystem.CODE128, BarcodeWidth = 2, BarcodeHeight = 50, BarcodeCharacterPosition = 2 },
        new PrintLine { LineType = PrintLineType.Image, Base64Image = "" },
        new PrintLine { LineType = PrintLineType.LineFeed },
    };

    /// <summary>
    /// Both steps must succeed. It then waits for GS V B 0, the cut that ends a receipt, so callers
    /// get every byte of the print.
    /// </summary>
    private static async Task<string> PrintAndReceive(PrinterBase printer, string address, PrinterDevice device)
    {
        Assert.True(await printer.Connect(address));
        Assert.True(await printer.PrintReceipt(Receipt));
        return Received(device, "\x1DVB\0");
    }

    /// <summary>What the device has received once it ends with end, or after two seconds.</summary>
    internal static string Received(PrinterDevice device, string end)
    {
        // Polls 100 times, 20 ms apart. On timeout it returns whatever arrived, so a failing
        // assert shows partial output instead of hanging.
        for (var i = 0; i < 100 && !device.Received.EndsWith(end); i++)
        {
            Thread.Sleep(20);
        }
        return device.Received;
    }

    [Fact]
    public async Task BluetoothPrinterPrintsReceiptThroughTheMappedDevice()
    {
        using var device = new PrinterDevice(0, TextWriter.Null);
        // Environment variables are process-wide, so this mapping stays set for later tests in the
        // run. The printer resolves the address used below to this loopback port.
        Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", $"AA:BB:CC:00:00:01=127.0.0.1:{device.Port}");
        var printer = new Infrastructure.Devices.Printer.EpsonEpos.Bluetooth.Printer(new Context(), PrinterModels.TM_M30, PrinterLanguages.Ank);

        var received = await PrintAndReceive(printer, "AA:BB:CC:00:00:01", device);

        // GS ! 0x11 sets double width and height for FontSize.High, and ESC E 0 turns emphasis
        // off. The literal is split because \x takes up to four hex digits, so "\x1BE" would read
        // as a single character.
        Assert.Contains("\x1D!\x11\x1B" + "E\0Big\n", received);
        // FontType.B gives ESC E 1, emphasis on.
        Assert.Contains("\x1B" + "E\x01" + "Bold\n", received);
        // The Bluetooth printer is expected to be disconnected once the receipt has printed.
        Assert.False(await printer.IsConnected());
    }

    [Fact]
    public async Task NetworkPrinterDispatchesImageBarcodeAndFeedLines()
    {
        using var device = new PrinterDevice(0, TextWriter.Null);
        var printer = new Infrastructure.Devices.Printer.EpsonEpos.Internet.Printer(new Context(), PrinterModels.TM_T88, PrinterLanguages.Ank);

        var received = await PrintAndReceive(printer, $"127.0.0.1:{device.Port}", device);

        // One raster image of one row of one byte with its pixel set: the empty image line adds none.
        Assert.StartsWith("\x1Dv0\0\x01\0\x01\0\x80", received);
        // The output starts with the raster command, so splitting on it leaves an empty first part
        // and exactly one other, which proves no second image was sent.
        Assert.Single(received.Split("\x1Dv0"), part => part.Length > 0);
        // Traced from the barcode line: GS H 2 from BarcodeCharacterPosition 2, GS w 2 from
        // BarcodeWidth 2 and GS h 0x32 from BarcodeHeight 50. Then comes GS k 73 (CODE128) with
        // length 7, which is "{B" plus the five digits.
        Assert.Contains("\x1DH\x02\x1Dw\x02\x1Dh\x32\x1Dk\x49\x07{B12345", received);
        // The LineFeed entry gives ESC d 1, feed one line, just before the cut.
        Assert.EndsWith("\x1B" + "d\x01\x1DVB\0", received);
    }

    [Theory]
    [InlineData("bt")]
    [InlineData("net")]
    public async Task ConnectToAnAddressNothingAnswersGivesFalse(string kind)
    {
        PrinterBase printer = kind == "bt"
            ? new Infrastructure.Devices.Printer.EpsonEpos.Bluetooth.Printer(new Context(), PrinterModels.TM_M30, PrinterLanguages.Ank)
            : new Infrastructure.Devices.Printer.EpsonEpos.Internet.Printer(new Context(), PrinterModels.TM_M30, PrinterLanguages.Ank);

        // The test relies on nothing listening on loopback port 1, and on the Bluetooth address
        // not being the one mapped in the other test.
        Assert.False(await printer.Connect(kind == "bt" ? "00:00:00:00:00:09" : "127.0.0.1:1"));
    }
}
