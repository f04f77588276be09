/*
 * Sends Link-OS output over TCP. Connect only builds the connection from "host:port";
 * CheckDeviceConnection, which the base print methods call first, opens it when needed and then
 * reads the print width.
 */
using System.Threading.Tasks;
using Infrastructure.Devices.Printer.Base;
using Zebra.Sdk.Comm;

namespace Infrastructure.Devices.Printer.LinkOS.Internet
{
    /// <summary>
    /// A Link-OS printer on the network, at "host:port".
    /// </summary>
    public class Printer : LinkOS.Printer
    {
        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Internet;

        public Printer(int paperSizeInMillimeters) : base(paperSizeInMillimeters)
        {
        }

        public override Task<bool> Connect(string connectionString)
        {
            var hostPort = connectionString.Split(':');
            // For "printer:9100" this gives host "printer" and port 9100; a string with no colon
            // throws here.
            Connection = new TcpConnection(hostPort[0], int.Parse(hostPort[1]));
            // Returns true without reaching the printer.
            return Task.FromResult(true);
        }

        protected override void CheckDeviceConnection()
        {
            if (!Connection.Connected)
            {
                Connection.Open();
            }
            // Runs after opening because the width query uses this connection.
            CheckPrinterResolution();
        }
    }
}
