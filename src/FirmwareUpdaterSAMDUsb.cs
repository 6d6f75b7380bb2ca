using System.IO.Ports;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication;
using ConnectedDevice.NET.Models;
using SparkLibrary.NET;

namespace TalmeLia;

/// <summary>
/// Writes the firmware into a unit on USB. A running unit is put into its SAM-BA bootloader the way
/// a USB SAM-BA bootloader is entered (its port opened at 1200 baud and closed), found again by the
/// USB discoverer and flashed; a unit already in its bootloader (one being restored) is flashed at
/// once.
/// </summary>
public class FirmwareUpdaterSAMDUsb : FirmwareUpdaterSAMD
{
    public const int BOOTLOADER_TOUCH_BAUD_RATE = 1200;

    /// <summary>
    /// The unit leaves its port and comes back in its bootloader; it is looked for once a second
    /// for up to ten seconds.
    /// </summary>
    private static readonly TimeSpan BOOTLOADER_FIND_INTERVAL = TimeSpan.FromSeconds(1);
    private const int BOOTLOADER_FIND_ATTEMPTS = 10;

    /// <summary>
    /// False for a unit that is already in its bootloader.
    /// </summary>
    public bool EnterBootloader { get; set; } = true;

    private UsbCommunicator Communicator;

    protected override DeviceCommunicator SambaLink => Communicator;

    public FirmwareUpdaterSAMDUsb()
    {
        // A serial link takes a whole XMODEM packet at once.
        MTU_PAYLOAD = 133;
    }

    protected override async void PerformUpgrade()
    {
        try
        {
            RemoteDevice bootloader = Device;
            if (EnterBootloader)
            {
                upgradeState = UpgradeState.REBOOTING;
                // The program's own link holds the port; the unit drops it anyway when it restarts.
                if (AppState.CurrentCommunicator.ConnectedDevice?.Address == Device.Address)
                {
                    await AppState.CurrentCommunicator.DisconnectFromDevice();
                }
                using (var touch = new SerialPort(Device.Address, BOOTLOADER_TOUCH_BAUD_RATE))
                {
                    touch.Open();
                }
                Logging.LogDebug("Bootloader requested on " + Device.Address);
                bootloader = await FindBootloader();
            }

            upgradeState = UpgradeState.WAIT_CONNECT_FOR_WRITE;
            Communicator = new UsbCommunicator(new DeviceCommunicatorParams { MessageTerminator = SAMBA_MSG_REPLY });
            await Communicator.ConnectToDevice(bootloader, null);
            StartEraseAndWrite();
        }
        catch (Exception ex)
        {
            Logging.LogError("Error during Firmware update: " + ex.Message);
            Finish(ex);
        }
    }

    /// <summary>
    /// The unit may come back under another name: the one at its old address is taken first, else
    /// the first one listed.
    /// </summary>
    private async Task<RemoteDevice> FindBootloader()
    {
        for (int attempt = 0; attempt < BOOTLOADER_FIND_ATTEMPTS; attempt++)
        {
            await Task.Delay(BOOTLOADER_FIND_INTERVAL);

            var discoverer = App.PLATFORM_SPECIFICS.GetUSBDeviceDiscoverer();
            var found = new TaskCompletionSource<List<RemoteDevice>>(TaskCreationOptions.RunContinuationsAsynchronously);
            discoverer.DiscoverFinished += (_, e) => found.TrySetResult(e.Devices);
            discoverer.ProgrammingMode = true;
            discoverer.Start();

            var devices = await found.Task;
            var device = devices.FirstOrDefault(d => d.Address == Device.Address) ?? devices.FirstOrDefault();
            if (device != null)
            {
                return device;
            }
        }
        throw new IOException("The unit was not found in its bootloader");
    }

    protected override async void Terminate()
    {
        try
        {
            if (Communicator != null)
            {
                await Communicator.DisconnectFromDevice();
            }
        }
        catch (Exception)
        {
        }
        upgradeState = UpgradeState.IDLE;
        IsUpgrading = false;
    }
}
