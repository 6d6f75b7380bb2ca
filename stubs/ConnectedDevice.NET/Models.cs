// Stand-in for the ConnectedDevice.NET library (not served by any registry): a device reachable at an
// address (a serial port path, a BLE id, or a name for the in-process demo unit).
namespace ConnectedDevice.NET.Models
{
    public class RemoteDevice
    {
        public RemoteDevice(string address)
        {
            Address = address;
            DisplayName = address;
        }

        public string Address { get; protected set; }

        public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }
}
