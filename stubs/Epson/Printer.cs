// Small working replacement for the Epson ePOS2 SDK (outside code): the printer members that EposPrinter
// calls. Commands are buffered as ESC/POS bytes and sent over "TCP:host[:port]" (default port 9100) or
// "BT:address" (through the Android Bluetooth stand-in).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;

namespace Epson.Epos2
{
    public class Epos2Exception : Exception
    {
        public const int ErrParam = 1;
        public const int ErrConnect = 2;
        public const int ErrTimeout = 3;
        public const int ErrIllegal = 5;
        public const int ErrDisconnect = 12;

        public Epos2Exception(int errorStatus, string message, Exception inner = null) : base(message, inner)
        {
            ErrorStatus = errorStatus;
        }

        public int ErrorStatus { get; }
    }

    public class Printer
    {
        public const int ParamDefault = -2;
        private const int DefaultTimeout = 15000;

        // Barcode kinds, as the ESC/POS GS k codes.
        public const int BarcodeUpcA = 65;
        public const int BarcodeUpcE = 66;
        public const int BarcodeEan13 = 67;
        public const int BarcodeCode39 = 69;
        public const int BarcodeItf = 70;
        public const int BarcodeCode128 = 73;

        private readonly MemoryStream commands = new MemoryStream();
        private Stream stream;
        private IDisposable connection;

        /// <summary>The printer series and language codes; one command set serves them all here.</summary>
        public Printer(int series, int lang, Context context)
        {
        }

        public bool Connected => stream != null;

        public void Connect(string target, int timeout)
        {
            if (stream != null)
            {
                throw new Epos2Exception(Epos2Exception.ErrIllegal, "Already connected");
            }
            var ms = timeout == ParamDefault ? DefaultTimeout : timeout;
            try
            {
                if (target.StartsWith("TCP:"))
                {
                    var hostPort = target.Substring(4).Split(':');
                    var client = new TcpClient();
                    if (!client.ConnectAsync(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 9100).Wait(ms))
                    {
                        client.Dispose();
                        throw new Epos2Exception(Epos2Exception.ErrTimeout, "Connect timed out: " + target);
                    }
                    connection = client;
                    stream = client.GetStream();
                }
                else if (target.StartsWith("BT:"))
                {
                    var socket = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(target.Substring(3)).CreateRfcommSocket();
                    socket.Connect();
                    connection = socket;
                    stream = socket.OutputStream;
                }
                else
                {
                    throw new Epos2Exception(Epos2Exception.ErrParam, "Unknown target: " + target);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is AggregateException || ex is FormatException || ex is IndexOutOfRangeException)
            {
                throw new Epos2Exception(Epos2Exception.ErrConnect, "Cannot connect to " + target, ex);
            }
        }

        public void Disconnect()
        {
            connection?.Dispose();
            connection = null;
            stream = null;
        }

        public void ClearCommandBuffer()
        {
            commands.SetLength(0);
        }

        public void AddText(string text)
        {
            Add(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Character width and height multipliers, 1 to 8.</summary>
        public void AddTextSize(int width, int height)
        {
            Add(0x1D, 0x21, (byte)((width - 1) << 4 | (height - 1)));
        }

        public void AddTextStyle(bool bold)
        {
            Add(0x1B, 0x45, (byte)(bold ? 1 : 0));
        }

        /// <summary>Font 0 (A) or 1 (B, the smaller one).</summary>
        public void AddTextFont(int font)
        {
            Add(0x1B, 0x4D, (byte)font);
        }

        public void AddFeedLine(int lines)
        {
            Add(0x1B, 0x64, (byte)lines);
        }

        /// <summary>hri: 0 none, 1 above, 2 below, 3 both; width is the module width in dots.</summary>
        public void AddBarcode(string data, int type, int hri, int width, int height)
        {
            if (type == BarcodeCode128 && !data.StartsWith("{"))
            {
                data = "{B" + data;
            }
            var bytes = Encoding.ASCII.GetBytes(data);
            Add(0x1D, 0x48, (byte)hri, 0x1D, 0x77, (byte)width, 0x1D, 0x68, (byte)height, 0x1D, 0x6B, (byte)type, (byte)bytes.Length);
            Add(bytes);
        }

        /// <summary>The bitmap as a raster image (GS v 0), dark pixels printed.</summary>
        public void AddImage(Bitmap bitmap)
        {
            // Dark pixels are chosen by a fixed threshold, with no halftoning, brightness or
            // region arguments. The Epson SDK's addImage takes those settings as parameters.
            var raster = Monochrome.Pack(bitmap, out var rowBytes);
            Add(0x1D, 0x76, 0x30, 0, (byte)rowBytes, (byte)(rowBytes >> 8), (byte)bitmap.Height, (byte)(bitmap.Height >> 8));
            Add(raster);
        }

        public void AddCut()
        {
            Add(0x1D, 0x56, 0x42, 0);
        }

        /// <summary>Sends the buffered commands and clears the buffer.</summary>
        public void SendData(int timeout)
        {
            if (stream == null)
            {
                throw new Epos2Exception(Epos2Exception.ErrDisconnect, "Not connected");
            }
            // The timeout argument is not used, and the write blocks until it finishes or throws.
            // The Epson SDK's sendData instead returns at once and reports the outcome later
            // through the printer's receive listener.
            try
            {
                stream.Write(commands.GetBuffer(), 0, (int)commands.Length);
                stream.Flush();
            }
            catch (IOException ex)
            {
                throw new Epos2Exception(Epos2Exception.ErrDisconnect, "Send failed", ex);
            }
            commands.SetLength(0);
        }

        private void Add(params byte[] bytes)
        {
            commands.Write(bytes, 0, bytes.Length);
        }
    }
}
