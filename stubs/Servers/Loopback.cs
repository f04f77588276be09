// Shared by the device stand-ins: accepts on a started listener, serving each client on a thread of its
// own, so that replies never wait for a busy thread pool; ends when the listener stops.
using System;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Servers
{
    internal static class Loopback
    {
        public static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
