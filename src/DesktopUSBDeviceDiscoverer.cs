using ConnectedDevice.NET.Models;

namespace TalmeLia;

/// <summary>
/// Lists the serial devices a unit appears as: /dev/ttyACM* and /dev/ttyUSB* on Linux, the COM
/// ports elsewhere.
/// </summary>
public class DesktopUSBDeviceDiscoverer : USBDeviceDiscoverBase
{
    public static string DEVICES_FOLDER = "/dev";

    public static readonly string[] SERIAL_DEVICE_PATTERNS = ["ttyACM*", "ttyUSB*"];

    public override event EventHandler<USBDeviceDiscoveredArgs> DiscoverFinished;

    protected override void Discover()
    {
        IsDiscovering = true;
        Task.Run(() =>
        {
            var result = new USBDeviceDiscoveredArgs();
            try
            {
                IEnumerable<string> ports = OperatingSystem.IsLinux()
                    ? SERIAL_DEVICE_PATTERNS.SelectMany(p => Directory.GetFiles(DEVICES_FOLDER, p)).Order()
                    : System.IO.Ports.SerialPort.GetPortNames();
                result.Devices.AddRange(ports.Select(p => new RemoteDevice(p)));
            }
            catch (Exception e)
            {
                result.Error = e;
            }

            // Stop() or Terminate() while listing drops the result.
            if (IsDiscovering)
            {
                IsDiscovering = false;
                DiscoverFinished?.Invoke(this, result);
            }
        });
    }

    protected override void Terminate()
    {
        IsDiscovering = false;
    }
}
