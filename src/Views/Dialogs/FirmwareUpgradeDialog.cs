using Avalonia.Controls;
using Avalonia.Threading;
using ConnectedDevice.NET.Models;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Models;
using TalmeLia.Views.Controls;

namespace TalmeLia.Views.Dialogs
{
    /// <summary>
    /// Base and XAML root of the firmware upgrade and restore dialogs: the target unit, where the
    /// firmware comes from, and the updater that writes it. It has no XAML of its own.
    /// </summary>
    public abstract class FirmwareUpgradeDialog : DialogControl
    {
        public enum FirmwareSourceType
        {
            LOCAL,
            REMOTE
        }

        protected SparkDevice Device { get; private set; }
        protected SparkDevice.SparkModelType ModelType { get; private set; }
        /// <summary>
        /// Firmware build on the unit; 0 when unknown (a unit to restore).
        /// </summary>
        protected uint FromVersion { get; private set; }
        protected uint HwRevision { get; private set; }
        /// <summary>
        /// Build of the downloaded firmware; 0 for a local file.
        /// </summary>
        protected uint ToVersion { get; set; }
        protected byte[] FirmwareFileData { get; set; }
        protected FirmwareSourceType SourceType { get; set; }

        private FirmwareUpdaterBase _updater;

        /// <summary>
        /// Created on first use by CreateUpdater, with its events routed to UpdateProgressed and
        /// UpdateFinished.
        /// </summary>
        protected FirmwareUpdaterBase Updater
        {
            get
            {
                if (_updater == null)
                {
                    _updater = CreateUpdater();
                    _updater.UpdateProgressed += UpdateProgressed;
                    _updater.UpdateFinished += UpdateFinished;
                }
                return _updater;
            }
        }

        protected FirmwareUpgradeDialog(DialogHostControl parent) : base(parent)
        {
        }

        protected FirmwareUpgradeDialog(DialogHostControl parent, SparkDevice device) : base(parent)
        {
            Device = device;
            ModelType = device.ModelType;
            FromVersion = device.FirmwareBuild;
            HwRevision = device.HardwareBuild;
        }

        /// <summary>
        /// "USB" or "BLE".
        /// </summary>
        protected abstract string GetInterfaceType();

        /// <summary>
        /// The USB updater; a unit to restore (firmware unknown) is already in its bootloader. Over
        /// BLE the updater ends every upgrade at once with an error, which UpdateFinished shows.
        /// </summary>
        protected virtual FirmwareUpdaterBase CreateUpdater()
        {
            if (GetInterfaceType() == "USB")
            {
                return new FirmwareUpdaterSAMDUsb { EnterBootloader = FromVersion != 0 };
            }
            return new UnavailableFirmwareUpdater(GetInterfaceType());
        }

        /// <summary>
        /// For a unit found while restoring: the model and hardware revision are the ones the user
        /// chose, and its firmware is unknown.
        /// </summary>
        protected void SetDevice(RemoteDevice device, SparkDevice.SparkModelType modelType, uint hwRevision)
        {
            Device = new SparkDevice(device)
            {
                ModelType = modelType,
                HardwareRevision = hwRevision.ToString()
            };
            ModelType = modelType;
            HwRevision = hwRevision;
            FromVersion = 0;
        }

        /// <summary>
        /// Looks up the latest firmware for the unit and downloads it. Every failure has been shown
        /// to the user when this returns false.
        /// </summary>
        protected virtual async Task<bool> VerifyRemoteSource()
        {
            VersionChecker.NewVersionResult checkResult = await VersionChecker.CheckFirmwareVersionAsync(ModelType, FromVersion, HwRevision);
            if (checkResult.Error != null)
            {
                string friendlyMsg = checkResult.Error is HttpRequestException ? l18n.Resources.PleaseCheckYourInternetConnection : checkResult.Error.Message;
                await OpenDialog(new MessageDialog(this, friendlyMsg, MessageDialog.DialogIcon.Error));
                return false;
            }

            ToVersion = checkResult.LatestVersionBuild;
            FirmwareFileData = await DownloadFromRepo(checkResult.LatestVersionLink);
            if (FirmwareFileData == null)
            {
                await OpenDialog(new MessageDialog(this, l18n.Resources.CantDownloadFirmwarePleaseRetry));
                return false;
            }

            SourceType = FirmwareSourceType.REMOTE;
            return true;
        }

        /// <summary>
        /// Returns null when the download fails.
        /// </summary>
        protected async Task<byte[]> DownloadFromRepo(string url)
        {
            try
            {
                HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };
                return await httpClient.GetByteArrayAsync(url);
            }
            catch (Exception ex)
            {
                Logging.LogError("Error while downloading firmware: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Progress comes as a 0..1 fraction, possibly off the UI thread; it is shown in the
        /// dialog's LayoutProgress overlay.
        /// </summary>
        protected virtual void UpdateProgressed(object sender, double e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                this.FindControl<LoadingOverlay>("LayoutProgress")?.SetProgress(e * 100);
            });
        }

        /// <summary>
        /// Tells the user how the upgrade ended, then closes with OK and true on success or false on
        /// failure.
        /// </summary>
        protected virtual void UpdateFinished(object sender, FirmwareUpdaterBase.FirmwareUpdateFinishedArgs e)
        {
            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                if (e.Error == null)
                {
                    Analytics.LogEvent(App.ANALYTICS_EVENT_FWUPGRADE_COMPLETED, new Dictionary<string, object>()
                    {
                        { "FromVersion", FromVersion },
                        { "ToVersion", ToVersion },
                        { "FirmwareSourceType", SourceType },
                        { "Interface", GetInterfaceType() },
                    });

                    await OpenDialog(new MessageDialog(this, l18n.Resources.YourTalmeLiaHasBeenUpgraded, MessageDialog.DialogIcon.Success));
                    Close(new DialogResult(DialogResult.ResultType.OK, true));
                }
                else
                {
                    Analytics.LogEvent(App.ANALYTICS_EVENT_FWUPGRADE_FAILED, new Dictionary<string, object>()
                    {
                        { "FromVersion", FromVersion },
                        { "ToVersion", ToVersion },
                        { "FirmwareSourceType", SourceType },
                        { "Interface", GetInterfaceType() },
                        { "Error", e.Error.ToString() },
                    });

                    string msg = String.Format(l18n.Resources.AProblemOccurredWithInfo, e.Error.Message);
                    await OpenDialog(new MessageDialog(this, msg, MessageDialog.DialogIcon.Error));
                    Close(new DialogResult(DialogResult.ResultType.OK, false));
                }
            });
        }

        /// <summary>
        /// Stands where the BLE updater belongs (its communicator is missing): it writes nothing and
        /// finishes at once with an error.
        /// </summary>
        private class UnavailableFirmwareUpdater : FirmwareUpdaterBase
        {
            private readonly string InterfaceType;

            public override event EventHandler<double> UpdateProgressed;
            public override event EventHandler<FirmwareUpdateFinishedArgs> UpdateFinished;

            public UnavailableFirmwareUpdater(string interfaceType)
            {
                InterfaceType = interfaceType;
            }

            protected override void PerformUpgrade()
            {
                Terminate();
                UpdateFinished?.Invoke(this, new FirmwareUpdateFinishedArgs
                {
                    Error = new NotSupportedException("Firmware upgrade over " + InterfaceType + " is not available in this version.")
                });
            }

            protected override void Terminate()
            {
                IsUpgrading = false;
            }
        }
    }
}
