// Plain stand-in for a receipt printer (device): listens on a loopback port, writes what it receives to
// its output with control bytes escaped, and answers the Link-OS language, ~HI and ~HS queries.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs.Servers
{
    public class PrinterDevice : IDisposable
    {
        private readonly TcpListener listener;
        private readonly TextWriter output;
        private readonly MemoryStream received = new MemoryStream();

        public PrinterDevice(int port, TextWriter output)
        {
            this.output = output;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Loopback.Accept(listener, Serve);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>"zpl", or "line_print" until a setvar to zpl when SwitchesToZpl.</summary>
        public string Language { get; set; } = "zpl";
        public bool SwitchesToZpl { get; set; } = true;
        public bool Ready { get; set; } = true;

        /// <summary>Every byte received so far, one character per byte.</summary>
        public string Received
        {
            get { lock (received) return Encoding.Latin1.GetString(received.ToArray()); }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new byte[65536];
                int count;
                try
                {
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var text = Encoding.Latin1.GetString(buffer, 0, count);
                        lock (received)
                        {
                            received.Write(buffer, 0, count);
                            output.WriteLine(Escape(text));
                        }
                        var reply = Answer(text);
                        if (reply != null)
                        {
                            stream.Write(Encoding.ASCII.GetBytes(reply));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private string Answer(string text)
        {
            if (text.Contains("setvar \"device.languages\" \"zpl\"") && SwitchesToZpl)
            {
                Language = "zpl";
            }
            if (text.Contains("getvar \"device.languages\""))
            {
                return "\"" + Language + "\"";
            }
            if (text.Contains("~HI"))
            {
                // Model, firmware, dots per millimetre, memory.
                return "\u0002ZD421,V84.20.18,8,8192KB\u0003\r\n";
            }
            if (text.Contains("~HS"))
            {
                // Paper out and pause flags in the first string, head open in the second.
                var notReady = Ready ? "0" : "1";
                return $"\u0002030,{notReady},{notReady},0800,000,0,0,0,000,0,0,0\u0003\r\n" +
                       $"\u0002001,0,{notReady},0,0,2,6,0,00000000,1,000\u0003\r\n\u00021234,0\u0003\r\n";
            }
            return null;
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '\n')
                    sb.Append("\\n\n");
                else if (c < 0x20 || c >= 0x7F)
                    sb.Append($"\\x{(int)c:X2}");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
