using ConnectedDevice.NET.Models;

namespace TalmeLia;

/// <summary>
/// Base of a firmware updater: Configure sets the target and the image, Start runs the upgrade,
/// which reports through UpdateProgressed (0..1) and ends with UpdateFinished.
/// </summary>
public abstract class FirmwareUpdaterBase
{
    public class FirmwareUpdateFinishedArgs : EventArgs
    {
        /// <summary>
        /// Null when the upgrade succeeded.
        /// </summary>
        public Exception Error { get; set; }
    }

    public abstract event EventHandler<double> UpdateProgressed;
    public abstract event EventHandler<FirmwareUpdateFinishedArgs> UpdateFinished;

    protected RemoteDevice Device { get; set; }
    protected byte[] FirmwareData { get; set; }
    public bool IsUpgrading { get; protected set; }

    public virtual void Configure(RemoteDevice device, byte[] firmwareData)
    {
        Device = device;
        FirmwareData = firmwareData;
    }

    public void Start()
    {
        IsUpgrading = true;
        PerformUpgrade();
    }

    protected abstract void PerformUpgrade();

    protected abstract void Terminate();
}
