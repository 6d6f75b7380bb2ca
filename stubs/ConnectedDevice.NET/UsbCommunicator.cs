// Stand-in for the ConnectedDevice.NET library (not served by any registry): the USB link. A unit
// on USB is a serial device (/dev/ttyACM*, /dev/ttyUSB*, COMn); RemoteDevice.Address is its path.
using System.IO;
using System.IO.Ports;
using System.Threading;
using ConnectedDevice.NET.Models;

namespace ConnectedDevice.NET.Communication
{
    public class UsbCommunicator : DeviceCommunicator
    {
        public const int BAUD_RATE = 115200;

        private SerialPort port;

        public UsbCommunicator(DeviceCommunicatorParams p) : base(p)
        {
        }

        protected override Task OpenLink(RemoteDevice device)
        {
            port = new SerialPort(device.Address, BAUD_RATE) { ReadTimeout = SerialPort.InfiniteTimeout };
            port.Open();
            var reader = new Thread(() => ReadLoop(port)) { IsBackground = true, Name = "UsbCommunicator reader" };
            reader.Start();
            return Task.CompletedTask;
        }

        private void ReadLoop(SerialPort p)
        {
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int n = p.BaseStream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) { throw new IOException("The serial device was closed"); }
                    HandleReceivedData(buffer.Take(n).ToArray());
                }
            }
            catch (Exception e)
            {
                // A port closed by CloseLink ends the loop quietly; anything else drops the link.
                if (ReferenceEquals(p, port))
                {
                    _ = DisconnectFromDevice(e);
                }
            }
        }

        protected override Task CloseLink()
        {
            var p = port;
            port = null;
            p?.Close();
            return Task.CompletedTask;
        }

        protected override Task WriteData(byte[] data)
        {
            port.BaseStream.Write(data, 0, data.Length);
            port.BaseStream.Flush();
            return Task.CompletedTask;
        }
    }
}
