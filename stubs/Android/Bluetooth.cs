// Stand-in for the Android platform (host): Bluetooth. A device's socket connects to the loopback
// endpoint that the environment variable BLUETOOTH_DEVICES names for its address ("ADDRESS=host:port;...").
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public BluetoothDevice GetRemoteDevice(string address)
        {
            return new BluetoothDevice(address);
        }
    }

    public class BluetoothDevice
    {
        public BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public BluetoothSocket CreateRfcommSocket()
        {
            return new BluetoothSocket(this);
        }
    }

    public class BluetoothSocket : IDisposable
    {
        private readonly BluetoothDevice device;
        private TcpClient client;

        public BluetoothSocket(BluetoothDevice device)
        {
            this.device = device;
        }

        public Stream OutputStream => client.GetStream();

        /// <summary>Throws IOException where no device answers at the address.</summary>
        public void Connect()
        {
            // Unlike Android, which connects over the radio, this stub looks the address up in
            // BLUETOOTH_DEVICES, ignoring case, and opens a TCP connection. An address that isn't
            // listed throws IOException.
            var endpoint = (Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES") ?? "").Split(';')
                .Select(entry => entry.Split('='))
                .FirstOrDefault(pair => pair.Length == 2 && string.Equals(pair[0].Trim(), device.Address, StringComparison.OrdinalIgnoreCase));
            if (endpoint == null)
            {
                throw new IOException("No Bluetooth device at " + device.Address);
            }
            var hostPort = endpoint[1].Trim().Split(':');
            try
            {
                client = new TcpClient(hostPort[0], int.Parse(hostPort[1]));
            }
            catch (SocketException ex)
            {
                throw new IOException("Bluetooth connection to " + device.Address + " failed", ex);
            }
        }

        public void Close()
        {
            client?.Close();
            client = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
