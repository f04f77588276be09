// Plain stand-in for the Ixdara Point terminal (device): listens on a main and a secondary loopback port,
// reads one XML request at a time and answers <RESPONSE> with RESULT, RESULT_CODE, TERMINATION_STATUS,
// RESPONSE_TEXT and COUNTER drawn from the request. An <ETRANSACTION> is decrypted with the key it was
// started with (AES-CBC, IV first) and answered as <ERESPONSE><PAYLOAD>, empty when it has no key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Stubs.Servers
{
    public class PointTerminal : IDisposable
    {
        private readonly TcpListener main;
        private readonly TcpListener secondary;
        private readonly string keyBase64;
        private int secondaryConnections;

        public PointTerminal(int mainPort, int secondaryPort, string keyBase64)
        {
            this.keyBase64 = keyBase64;
            main = new TcpListener(IPAddress.Loopback, mainPort);
            secondary = new TcpListener(IPAddress.Loopback, secondaryPort);
            main.Start();
            secondary.Start();
            Loopback.Accept(main, client => Serve(client, true));
            Loopback.Accept(secondary, client =>
            {
                Interlocked.Increment(ref secondaryConnections);
                Serve(client, false);
            });
        }

        public int MainPort => ((IPEndPoint)main.LocalEndpoint).Port;
        public int SecondaryPort => ((IPEndPoint)secondary.LocalEndpoint).Port;
        public int SecondaryConnections => secondaryConnections;

        /// <summary>How long to wait before answering on the main port.</summary>
        public int ReplyDelay { get; set; }

        /// <summary>Each request received, decrypted where it came encrypted.</summary>
        public List<XElement> Requests { get; } = new List<XElement>();

        public TextWriter Output { get; set; } = TextWriter.Null;

        public void Dispose()
        {
            main.Stop();
            secondary.Stop();
        }

        private void Serve(TcpClient client, bool isMain)
        {
            using (client)
            {
                var stream = client.GetStream();
                var text = new StringBuilder();
                var buffer = new byte[8192];
                try
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        text.Append(Encoding.UTF8.GetString(buffer, 0, count));
                        XElement request;
                        try
                        {
                            request = XElement.Parse(text.ToString().TrimStart('\uFEFF'));
                        }
                        catch (XmlException)
                        {
                            continue;
                        }
                        text.Clear();
                        Output.WriteLine($"{(isMain ? "MAIN" : "SEC")} request: {request}");
                        var reply = Answer(request).ToString();
                        if (isMain)
                        {
                            Thread.Sleep(ReplyDelay);
                        }
                        Output.WriteLine($"{(isMain ? "MAIN" : "SEC")} reply: {reply}");
                        stream.Write(Encoding.UTF8.GetBytes(reply));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private XElement Answer(XElement request)
        {
            if (request.Name != "ETRANSACTION")
            {
                lock (Requests) Requests.Add(request);
                return Response(request);
            }
            if (keyBase64 == null)
            {
                return new XElement("ERESPONSE", new XElement("PAYLOAD"));
            }
            using var aes = Aes.Create();
            aes.Key = Convert.FromBase64String(keyBase64);
            var message = Convert.FromBase64String((string)request.Element("PAYLOAD"));
            var inner = XElement.Parse(Encoding.UTF8.GetString(aes.DecryptCbc(message.AsSpan(16), message.AsSpan(0, 16))));
            lock (Requests) Requests.Add(inner);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(Response(inner).ToString()), aes.IV);
            var payload = new byte[16 + cipher.Length];
            aes.IV.CopyTo(payload, 0);
            cipher.CopyTo(payload, 16);
            return new XElement("ERESPONSE", new XElement("PAYLOAD", Convert.ToBase64String(payload)));
        }

        private static XElement Response(XElement request)
        {
            return new XElement("RESPONSE",
                new XElement("RESPONSE_TEXT", $"{request.Element("FUNCTION_TYPE")?.Value} {request.Element("COMMAND")?.Value} processed"),
                new XElement("RESULT", "OK"),
                new XElement("RESULT_CODE", "-1"),
                new XElement("TERMINATION_STATUS", "SUCCESS"),
                new XElement("COUNTER", request.Element("COUNTER")?.Value ?? "0"));
        }
    }
}
