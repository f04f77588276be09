/*
 * Builds ZPL label strings and bitmaps and sends them to a Zebra printer through a Zebra SDK
 * Connection. Subclasses provide the Connection and CheckDeviceConnection. The text, barcode and
 * line-feed paths each produce a complete ^XA…^XZ label, encode it as UTF-8 and write it, opening
 * the connection first when needed. PrintReceipt opens the connection, passes the lines to the
 * base implementation and closes the connection in a finally block. The shared field
 * printerPrintWidth decides scaling, centring and font choice, and CheckPrinterResolution sets it
 * once from the printer's ~HI reply. SDK status queries guard the bitmap and barcode paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Graphics;
using System.Threading.Tasks;
using Android.Graphics;
using Infrastructure.Devices.Printer.Base;
using Android.Bluetooth;
using Android.Content;
using MelriVik.Omni.Domain.DataModel.Base.Printer;

namespace Infrastructure.Devices.Printer.LinkOS
{
    public abstract class Printer : PrinterBase
    {
        /// <summary>
        /// Every label built here starts with ^XA and ^POI, which sets inverted print orientation,
        /// and closes with ^XZ.
        /// </summary>
        protected const string Start = "^XA^POI";
        protected const string End = "^XZ"; 
        protected const string FieldSeperator = "^FS";
        protected const string FieldData = "^FD";
        /// <summary>
        /// Fixed at construction. CheckPrinterResolution multiplies it by the printer's dots per
        /// millimetre to get printerPrintWidth.
        /// </summary>
        protected readonly int paperSizeInMillimeters;
        /// <summary>
        /// Stays 0 until CheckPrinterResolution fills it. GetNormalText, GetBarcode and PrintBitmap
        /// read it as it stands.
        /// </summary>
        protected int printerPrintWidth; //width in the general case 576 (72 mm) or 832 (104 mm)

        #region abstract methods

        /// <summary>
        /// Every print path except PrintBitmap calls this first, before Connection is used.
        /// </summary>
        protected abstract void CheckDeviceConnection();
        #endregion

        public override bool UsesPrinterWidth => true;
        /// <summary>
        /// Subclasses assign it. IsConnected treats null as disconnected.
        /// </summary>
        protected Connection Connection { get; set; }

        protected Printer(int paperSizeInMillimeters)
        {
            this.paperSizeInMillimeters = paperSizeInMillimeters;
        }

        /// <summary>
        /// The base receipt logic runs with allowDisconnect set to true, whatever the caller
        /// passed.
        /// </summary>
        public override async Task<bool> PrintReceipt(
            List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig printerConfig = null)
        {
            try
            {
                CheckDeviceConnection();

                // Opens the connection when it is not open yet; an open one is kept.
                if (!await IsConnected())
                {
                    Connection.Open();
                }

                return await base.PrintReceipt(receipt, true, printerConfig);
            }
            finally
            {             
                // Runs whether the base call returns or throws, so a receipt always ends with the
                // connection closed when one exists. Later Print calls reopen it.
                if (await IsConnected())
                {
                    Connection.Close();
                }
            }
        }

        public override async Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            // For a font type other than A, B or C, GetNormalText returns an empty string, and
            // Print then writes zero bytes.
            var printText = GetNormalText(printerConfig, text, fontSize, fontType);
            return await Print(printText);
        }

        public override Task<bool> Print(string text)
        {
            try
            {
                CheckDeviceConnection();

                if (!Connection.Connected)
                {
                    Connection.Open();
                }

                // Writes without any status or language check. The catch below rethrows with the
                // original stack.
                Connection.Write(GetBytes(text));
            }
            catch (Exception)
            {
                throw;
            }

            return Task.FromResult(true);
        }
        
        public override Task<bool> PrintBitmap(Bitmap bitmap)
        {
            // Only oversized images are scaled, and the aspect ratio is kept. Example: 800x400 at
            // width 576 gives height 400*576/800 = 288. The long cast keeps the product from
            // overflowing int.
            if (bitmap.Width > printerPrintWidth)
            {
                bitmap = Bitmap.CreateScaledBitmap(bitmap, printerPrintWidth, (int)((long)bitmap.Height * printerPrintWidth / bitmap.Width), false);
            }

            // Both checks run before any byte is written and throw ApplicationException on
            // failure, so a failed check writes nothing.
            CheckPrinterLanguage(Connection);
            PreCheckPrinterStatus(Connection);

            // A label with no fields whose ^LL sets the label length to the image height before
            // the SDK prints the image.
            Connection.Write(GetBytes(Start + $"^LL{bitmap.Height}^FO0,0" + End));
            var printer = ZebraPrinterFactory.GetInstance(Connection);
            // The x offset centres the image. Example: width 576 and an image 400 wide give
            // (576-400)/2 = 88.
            printer.PrintImage(ZebraImageFactory.GetImage(bitmap), (printerPrintWidth - bitmap.Width) / 2, 0, bitmap.Width, bitmap.Height, false);

            return Task.FromResult(true);
        }

        public override Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition)
        {
            try
            {
                CheckDeviceConnection();

                if (!Connection.Connected)
                {
                    Connection.Open();
                }

                string printString = GetBarcode(data, barcodeSystem, width, height);
                Connection.Write(GetBytes(printString));
                
                // Blocks until the printer's receive buffer is empty, and throws if the printer
                // stops being ready.
                PostPrintCheckStatus(Connection);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Task.FromResult(true);
        }

        public override Task<bool> PrintLineFeed()
        {
            return Print(LineFeed());
        }
        
        public override Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode){
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reports the current state synchronously, wrapped in a completed task.
        /// </summary>
        public override Task<bool> IsConnected()
        {
            if (Connection == null)
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(Connection.Connected);
        }

        /// <summary>
        /// Queries the SGD variable device.languages, waiting at most 500 ms in total and 100 ms
        /// for more data. A reply containing zpl returns at once. A reply containing line_print, or
        /// neither word, leads to a setvar to zpl and a second query, and the method throws if zpl
        /// is still absent. line_print is tested first, so a reply containing both words still
        /// triggers the switch.
        /// </summary>
        protected void CheckPrinterLanguage(Connection connection)
        {
            if (!connection.Connected) connection.Open();
            byte[] reply = connection.SendAndWaitForResponse(this.GetBytes("! U1 getvar \"device.languages\"\r\n"), 500, 100, null);
            string langResponse = Encoding.UTF8.GetString(reply, 0, reply.Length);

            if (langResponse.Contains("line_print"))
            {
                string errorMessage = "Printer to ZPL Control Language";
            }
            else if (langResponse.Contains("zpl"))
            {
                return;
            }

            connection.Write(this.GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
            reply = connection.SendAndWaitForResponse(this.GetBytes("! U1 getvar \"device.languages\"\r\n"), 500, 100, null);
            langResponse = Encoding.UTF8.GetString(reply, 0, reply.Length);

            if (!langResponse.Contains("zpl"))
            {
                throw new ApplicationException("Printer language not set. Not a ZPL printer.");
            }
        }
        /// <summary>
        /// Polls status with no delay and no iteration limit for as long as formats remain buffered
        /// and the printer is ready. It ends when the buffer empties, or throws when the printer
        /// reports not ready.
        /// </summary>
        protected void PostPrintCheckStatus(Connection connection)
        {
            ZebraPrinter printer = ZebraPrinterFactory.GetInstance(connection);
            PrinterStatus printerStatus = printer.GetCurrentStatus();

            while (printerStatus.numberOfFormatsInReceiveBuffer > 0 && printerStatus.isReadyToPrint)
            {
                printerStatus = printer.GetCurrentStatus();
            }

            if (!printerStatus.isReadyToPrint)
            {
                throw new ApplicationException("Error during print. Printer status: " + printerStatus.ToString());
            }
        }
        protected void PreCheckPrinterStatus(Connection connection)
        {
            var printer = ZebraPrinterFactory.GetInstance(connection);
            var printerStatus = printer.GetCurrentStatus();

            if (!printerStatus.isReadyToPrint)
            {
                throw new ApplicationException("Unable to print. Printer is " + printerStatus.ToString());
            }
        }
        /// <summary>
        /// Runs the query only while the width is 0, so the result is cached. The third
        /// comma-separated field of the ~HI reply is read as dots per millimetre, for example 8 *
        /// 72 mm = 576. A reply with fewer than three fields, or a non-numeric third field, throws.
        /// </summary>
        protected void CheckPrinterResolution()
        {
            if (printerPrintWidth != 0) return;

            if (!Connection.Connected) Connection.Open();
            byte[] reply = Connection.SendAndWaitForResponse(GetBytes("~HI"), 500, 100, null);
            string configString = Encoding.UTF8.GetString(reply, 0, reply.Length);
 
            string[] configValues = configString.Split(',');
            var dotsPerMillimeter = Convert.ToInt32(configValues[2]);
            printerPrintWidth = dotsPerMillimeter * paperSizeInMillimeters;
        }

        private string GetNormalText(PrinterConfig printerConfig, string text, FontSize fontSize, FontType fontType)
        {
            string printString;
            string encodingStart = "^CI28";
            string pageHeightStart = "^LL30";
            string firstFieldStart = "^FO1,10";
            string secondFieldStart = "^FO2,11";

            //empty lines are replaced by blanks. otherwise the printer isn't triggered to print.
            if (string.IsNullOrEmpty(text))
            {
                text = " ";
            }

            // A configured font string has the form name;height;width. It binds the name to alias
            // Z with ^CW and prints with ^AZN. It is used only when it splits into exactly three
            // parts; otherwise the built-in fonts below apply. For example, X;30;20 gives ^CWZ,X
            // and ^AZN,30,20.
            if (printerConfig != null)
            {
                // In the bold branch, fontSize is ignored and PrinterBold is always used.
                if (fontType == FontType.B)
                {
                    var split = FontFromConfig(printerConfig.PrinterBold);
                    if (split.Length == 3)
                    {
                        // The first label only defines the font. The second prints the text twice,
                        // one dot right and one dot down, to thicken the strokes.
                        printString = "^XA^POI" + $"^CWZ,{split[0]}^FS^XZ" +
                                      "^XA^POI" + encodingStart + pageHeightStart + firstFieldStart +
                                      $"^AZN,{split[1]},{split[2]}" + FieldData + text + FieldSeperator +
                                      secondFieldStart + $"^AZN,{split[1]},{split[2]}" + FieldData + text + "^FS^XZ";
                        return printString;
                    }
                }
                else
                {
                    if (fontSize == FontSize.Normal)
                    {
                        var split = FontFromConfig(printerConfig.PrinterNormal);
                        if (split.Length == 3)
                        {
                            printString = "^XA^POI" + $"^CWZ,{split[0]}^FS^XZ" +
                                               "^XA^POI" + encodingStart + pageHeightStart + firstFieldStart + $"^AZN,{split[1]},{split[2]}" + FieldData + text + "^FS^XZ";
                            return printString;
                        }
                    }
                    // FontSize.Small has no configured font, so it always falls through to the
                    // built-in fonts.
                    if (fontSize == FontSize.High)
                    {
                        var split = FontFromConfig(printerConfig.PrinterHigh);

                        if (split.Length == 3)
                        {
                            pageHeightStart = "^LL40";
                            // Unlike Normal and Bold, this defines the font inside the same label
                            // that prints and uses a 40-dot label length.
                            printString = "^XA^POI" + $"^CWZ,{split[0]}" + FieldSeperator +
                                          encodingStart + $"{pageHeightStart}{firstFieldStart}^AZN,{split[1]},{split[2]}" + FieldData + text + "^FS^XZ";
                            return printString;
                        }
                    }
                }
            }
            string fontStart = string.Empty;

            // 576 dots is the 72 mm width. Narrower widths, including the unset value 0, take the
            // second font set.
            if (printerPrintWidth >= 576)
            {
                if (fontSize == FontSize.Small)
                {
                    fontStart = "^AAN,2,2";
                    pageHeightStart = "^LL30"; 
                }
                else if (fontSize == FontSize.Normal)
                {
                    fontStart = "^AAN,15,12";
                    pageHeightStart = "^LL30";
                }
                else if (fontSize == FontSize.High)
                {
                    fontStart = "^AAN,0,20";
                    pageHeightStart = "^LL40";
                }
            }
            else
            {
                if (fontSize == FontSize.Small)
                {
                    fontStart = "^AAN,10,6";
                    pageHeightStart="^LL30";
                }
                else if (fontSize == FontSize.Normal)
                {
                    fontStart = "^AB,N";
                    pageHeightStart = "^LL30";
                }
                else if (fontSize == FontSize.High)
                {
                    fontStart = "^AF,N,8,8";
                    pageHeightStart = "^LL40";
                }
            }

            // Bold prints the text twice at offsets one dot apart. A and C print it once with
            // ^CI28 for UTF-8 text.
            if (fontType == FontType.B)
            {
                printString = Start + pageHeightStart + firstFieldStart + fontStart + FieldData + text + FieldSeperator +
                              secondFieldStart + fontStart + FieldData + text + "^FS^XZ";
            }
            else if (fontType == FontType.A || fontType == FontType.C)
            {
                printString = Start + encodingStart + pageHeightStart + firstFieldStart + fontStart + FieldData + text + "^FS^XZ";
            }
            else 
                printString = string.Empty;
            return printString;
        }
        
        /// <summary>
        /// Only CODE128 and EAN13 produce a barcode field. Every other system reaches default, and
        /// the label then carries only ^FO0,10 and ^BY with no label length.
        /// </summary>
        protected string GetBarcode(string text, BarcodeSystem barcodeSystem, int width, int height)
        {
            string sCommand;
            string pageHeightStart = string.Empty;
            string firstFieldStart = "^FO0,10";
            string barcodeHeader = string.Empty;
            
            int contentWidth = 0;

            switch (barcodeSystem)
            {
                case BarcodeSystem.CODE128:
                    barcodeHeader += $"^BCN,{height},Y,N,N";
                    barcodeHeader += FieldData + text + FieldSeperator;
                    // The estimated width is 11 modules per character plus 33, times the module
                    // width. For example, 10 characters at width 2 gives (110 + 33) * 2 = 286
                    // dots.
                    contentWidth = ((text.Length * 11) + 22 + 11) * width;
                    // The extra 40 dots leave room for the interpretation line that the Y flag
                    // prints under the bars.
                    pageHeightStart = $"^LL{(height + 40)}";
                    if (contentWidth > printerPrintWidth)
                    {
                        // Shrinks the module width until the code fits. Example: 20 characters at
                        // width 3 give 253*3 = 759 > 576, so width becomes floor(576/759*3) = 2,
                        // contentWidth = 506 and the offset is (576-506)/2 = 35. Very long text
                        // can floor the width to 0.
                        width = (int)Math.Floor(((double)printerPrintWidth / contentWidth) * width);
                        contentWidth = ((text.Length * 11) + 22 + 11) * width;
                    }

                    firstFieldStart = $"^FO{(printerPrintWidth - contentWidth) / 2},10";
                    break;

                case BarcodeSystem.EAN13:
                    barcodeHeader += $"^BEN,{height},Y,N";
                    barcodeHeader += FieldData + text + FieldSeperator;
                    // An EAN-13 code is 95 modules whatever the text, with the same fitting and
                    // centring as the case above.
                    contentWidth = 95 * width;
                    pageHeightStart = $"^LL{(height + 40)}";
                    if (contentWidth > printerPrintWidth)
                    {
                        width = (int)Math.Floor(((double)printerPrintWidth / contentWidth) * width);
                        contentWidth = 95 * width;
                    }

                    firstFieldStart = $"^FO{(printerPrintWidth - contentWidth) / 2},10";
                    break;

                case BarcodeSystem.DATAMATRIX:
                case BarcodeSystem.QRCODE:
                case BarcodeSystem.PDF417:
                case BarcodeSystem.JAN13:
                case BarcodeSystem.CODE39:
                case BarcodeSystem.UPCA:
                case BarcodeSystem.UPCE:
                case BarcodeSystem.ITF14:
                case BarcodeSystem.ITF16:
                default:
                    break;
            }
            
            // Built after the switch because the fitting step may have reduced width. The 2 is the
            // wide-to-narrow bar ratio.
            sCommand = $"^BY{width},2";

            // ^BY appears before the barcode command in the label, so the module width applies to
            // it.
            return Start + firstFieldStart + sCommand + pageHeightStart + barcodeHeader + End;
        }
        
        private string LineFeed()
        {
            // A three-space field on an 80-dot label. The printer prints and feeds blank space,
            // because an empty field would not trigger printing.
            return "^XA^POI" + "^LL80" + "^FO1,10" + "^AD,N" + $"^FD{"   "}^FS" + "^XZ";
        }

        private string SolidLine()
        {
            // A 60-dot label holding 49 underscores in font P.
            return "^XA^POI" + "^LL60" + "^FO1,10" + "^AP,N" + $"^FD{string.Empty.PadRight(49, '_')}^FS" + "^XZ";
        }

        private string QRCode(string text)
        {
            // ^BQ selects model 2 at magnification 10. The QA prefix in the field data sets error
            // correction Q and automatic input mode.
            return "^XA^LL300^FO70,10^BQ,2,10^FDQA," + text + "^FS^XZ";
        }

        protected string[] FontFromConfig(string config)
        {
            // A null config throws NullReferenceException here, and a string without ';' yields
            // one part, which the callers do not accept.
            return config.Split(';');
        }

        protected byte[] GetBytes(string str)
        {
            // All command strings, including SGD queries, are sent as UTF-8.
            return Encoding.UTF8.GetBytes(str);
        }

    }
}
