// Small working replacement for the Zebra Link-OS SDK (outside code): a connection over a real TCP
// socket, the printer status read from the printer's ~HS reply, and images sent as ZPL graphic fields.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Android.Graphics;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics;

namespace Zebra.Sdk.Comm
{
    public interface Connection
    {
        bool Connected { get; }
        void Open();
        void Close();
        void Write(byte[] data);
        byte[] SendAndWaitForResponse(byte[] data, int maxTimeoutForRead, int timeToWaitForMoreData, string terminator);
    }

    public class ConnectionException : IOException
    {
        public ConnectionException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class TcpConnection : Connection
    {
        private readonly string address;
        private readonly int port;
        private TcpClient client;

        public TcpConnection(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        public bool Connected => client?.Connected == true;

        /// <summary>Does nothing when already open.</summary>
        public void Open()
        {
            if (Connected)
            {
                return;
            }
            try
            {
                client = new TcpClient(address, port);
            }
            catch (SocketException ex)
            {
                throw new ConnectionException($"Cannot connect to {address}:{port}", ex);
            }
        }

        public void Close()
        {
            client?.Close();
            client = null;
        }

        public void Write(byte[] data)
        {
            if (!Connected)
            {
                throw new ConnectionException("The connection is not open", null);
            }
            client.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes data, waits up to maxTimeoutForRead ms for a reply, then reads until no more comes
        /// within timeToWaitForMoreData ms or the reply ends with terminator.
        /// </summary>
        public byte[] SendAndWaitForResponse(byte[] data, int maxTimeoutForRead, int timeToWaitForMoreData, string terminator)
        {
            Write(data);
            var socket = client.Client;
            var response = new MemoryStream();
            var buffer = new byte[4096];
            if (socket.Poll(maxTimeoutForRead * 1000, SelectMode.SelectRead))
            {
                do
                {
                    var count = socket.Receive(buffer);
                    if (count == 0)
                    {
                        break;
                    }
                    response.Write(buffer, 0, count);
                    if (terminator != null && Encoding.UTF8.GetString(response.ToArray()).EndsWith(terminator))
                    {
                        break;
                    }
                }
                while (socket.Poll(timeToWaitForMoreData * 1000, SelectMode.SelectRead));
            }
            return response.ToArray();
        }
    }
}

namespace Zebra.Sdk.Graphics
{
    public class ZebraImage
    {
        public ZebraImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public static class ZebraImageFactory
    {
        public static ZebraImage GetImage(Bitmap bitmap)
        {
            return new ZebraImage(bitmap);
        }
    }
}

namespace Zebra.Sdk.Printer
{
    public class PrinterStatus
    {
        public bool isPaperOut;
        public bool isPaused;
        public bool isHeadOpen;
        public bool isRibbonOut;
        public int numberOfFormatsInReceiveBuffer;
        public bool isReadyToPrint;

        /// <summary>Parses the three STX/ETX-framed strings of a ~HS reply.</summary>
        public PrinterStatus(string hostStatus)
        {
            var strings = hostStatus.Split('\u0002', StringSplitOptions.RemoveEmptyEntries);
            if (strings.Length < 2)
            {
                throw new IOException("Malformed host status: " + hostStatus);
            }
            var first = strings[0].Split(',');
            var second = strings[1].Split(',');
            isPaperOut = first[1] == "1";
            isPaused = first[2] == "1";
            numberOfFormatsInReceiveBuffer = int.Parse(first[4]);
            isHeadOpen = second[2] == "1";
            isRibbonOut = second[3] == "1";
            isReadyToPrint = !(isPaperOut || isPaused || isHeadOpen || isRibbonOut);
        }

        public override string ToString()
        {
            if (isReadyToPrint)
            {
                return "Ready To Print";
            }
            return string.Join(", ", new[] { isPaperOut ? "Paper Out" : null, isPaused ? "Paused" : null, isHeadOpen ? "Head Open" : null, isRibbonOut ? "Ribbon Out" : null }.Where(problem => problem != null));
        }
    }

    public class ZebraPrinter
    {
        private readonly Connection connection;

        public ZebraPrinter(Connection connection)
        {
            this.connection = connection;
        }

        public PrinterStatus GetCurrentStatus()
        {
            var reply = connection.SendAndWaitForResponse(Encoding.ASCII.GetBytes("~HS"), 5000, 100, null);
            return new PrinterStatus(Encoding.ASCII.GetString(reply));
        }

        /// <summary>
        /// Prints the image at x, y as a ^GFA graphic field, scaled to width and height; insideFormat
        /// false wraps the field in a format of its own.
        /// </summary>
        public void PrintImage(ZebraImage image, int x, int y, int width, int height, bool insideFormat)
        {
            var bitmap = image.Bitmap;
            if (width > 0 && height > 0 && (width != bitmap.Width || height != bitmap.Height))
            {
                bitmap = Bitmap.CreateScaledBitmap(bitmap, width, height, false);
            }
            var data = Monochrome.Pack(bitmap, out var rowBytes);
            var field = $"^FO{x},{y}^GFA,{data.Length},{data.Length},{rowBytes},{Convert.ToHexString(data)}^FS";
            connection.Write(Encoding.ASCII.GetBytes(insideFormat ? field : "^XA" + field + "^XZ"));
        }
    }

    public static class ZebraPrinterFactory
    {
        /// <summary>
        /// In this stub the printer is built without contacting it. In the Link-OS SDK, by
        /// contrast, the factory queries the connected printer for its control language and can
        /// throw when it cannot determine one.
        /// </summary>
        public static ZebraPrinter GetInstance(Connection connection)
        {
            return new ZebraPrinter(connection);
        }
    }
}
