/*
 * Guides the user through recovering the firmware of a USB-connected device as a sequence of
 * carousel slides: a preliminary notice, model and hardware-revision selection, device detection
 * and the recovery itself. OnOpened fills both combo boxes and shows the first slide, and each
 * confirm button moves to the next one. Detection runs the USB discoverer first in programming
 * mode and, if nothing is found, once more in normal mode. The recover slide checks the remote
 * source for the latest firmware, downloads it and starts the updater. The updater's finish
 * callback logs analytics, shows the outcome and closes the dialog with a success flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DialogHostAvalonia;
using TalmeLia.l18n;
using TalmeLia.Models;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;

namespace TalmeLia.Views.Dialogs;

public partial class FirmwareRecoverDialog : FirmwareUpgradeDialog
{
    /// <summary>
    /// Indices into CarouselSlides.SelectedIndex, so each must match the position of its slide in
    /// the carousel.
    /// </summary>
    private readonly int PANELID_PRELIMINARY   = 0;
    private readonly int PANELID_MODELSELECT   = 1;
    private readonly int PANELID_DETECTDEVICE  = 2;
    private readonly int PANELID_RECOVER       = 3;

    /// <summary>
    /// Chosen on the model-select slide and passed to SetDevice together with the discovered
    /// device.
    /// </summary>
    private SparkDevice.SparkModelType SelectedModelType;
    private uint SelectedHardwareRevision;

    /// <summary>
    /// Assigned in OnOpened, and GoToDetectDevice uses it, so detection can only start after the
    /// dialog has opened.
    /// </summary>
    private USBDeviceDiscoverBase Discoverer;

    public FirmwareRecoverDialog(DialogHostControl parent) : base(parent)
    {
        InitializeComponent();
    }

    protected override string GetInterfaceType()
    {
        return "USB";
    }
    
    public override async void OnOpened()
    {
        base.OnOpened();
        Discoverer = App.PLATFORM_SPECIFICS.GetUSBDeviceDiscoverer();

        SparkDevice.SparkModelType[] recoverableModelTypes = SparkDevice.GetRecoverableModelTypes();
        ComboModelTypes.Items.Clear();
        foreach (SparkDevice.SparkModelType x in recoverableModelTypes)
        {
            ComboModelTypes.Items.Add(new ModelTypesItem(x));
        }
        uint[] recoverableHwRevisions = SparkDevice.GetRecoverableHwRevisions();
        
        // sort List<UInt32> descending (67, 34, 12)
        var sortedListDescending = recoverableHwRevisions.OrderDescending();
        ComboHardwareRevisions.Items.Clear();
        foreach (uint x in sortedListDescending)
        {
            ComboHardwareRevisions.Items.Add(new HardwareRevisionItem(x));
        }
        // Revision 0 is appended after the sorted revisions, so it is always the last entry, and
        // HardwareRevisionItem shows it as the localized "unknown" text instead of a number.
        ComboHardwareRevisions.Items.Add(new HardwareRevisionItem(0));
        
        GoToPreliminary();
    }
    
    private void GoToPreliminary()
    {
        CarouselSlides.SelectedIndex = PANELID_PRELIMINARY;
    }

    private async void ButtonPreliminaryConfirm_Click(object sender, RoutedEventArgs e)
    {
        GoToModelSelect();
    }

    private void GoToModelSelect()
    {
        CarouselSlides.SelectedIndex = PANELID_MODELSELECT;
    }
    
    private async void ButtonModelSelectConfirm_Click(object sender, RoutedEventArgs e)
    {
        // Both selections are required, so if either combo is empty the click does nothing and the
        // user stays on this slide.
        if (ComboModelTypes.SelectedItem == null || ComboHardwareRevisions.SelectedItem == null) return;
        
        var sparkModelSelection   = ComboModelTypes.SelectedItem as ModelTypesItem;
        SelectedModelType         = sparkModelSelection.Type;
        SelectedHardwareRevision  =(ComboHardwareRevisions.SelectedItem as HardwareRevisionItem).Revision;
        
        GoToDetectDevice();
    }

    private void GoToDetectDevice()
    {
        CarouselSlides.SelectedIndex = PANELID_DETECTDEVICE;
        
        // Try once in programming mode and the second time in normal mode
        TriedProgrammingModeDetection = false;
        Discoverer.ProgrammingMode    = true;
        // DiscovererOnDiscoverFinished handles both passes, so this one subscription also serves
        // the normal-mode retry.
        Discoverer.DiscoverFinished += DiscovererOnDiscoverFinished;
        Discoverer.Start();
    }

    /// <summary>
    /// False during the programming-mode pass and set to true when the normal-mode pass starts, so
    /// a second empty result ends the search instead of retrying again.
    /// </summary>
    bool TriedProgrammingModeDetection = false;
    
    private async void DiscovererOnDiscoverFinished(object sender, USBDeviceDiscoverBase.USBDeviceDiscoveredArgs e)
    {
        // Call from another thread, so need to access UI on main thread.
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // When several devices are found, only the first is used.
            if (e.Devices.Count > 0)
            {
                SetDevice(e.Devices[0], SelectedModelType, SelectedHardwareRevision);
                GoToRecover();
            }
            else if (!TriedProgrammingModeDetection)
            {
                // First discovery failed, so now try again in normal mode
                TriedProgrammingModeDetection = true;
                // The discoverer is stopped, switched to normal mode and restarted, and this
                // handler runs again when that pass finishes.
                Discoverer.Stop();
                Discoverer.ProgrammingMode = false;
                Discoverer.Start();
            }
            else
            {
                await OpenDialog(new MessageDialog(this, l18n.Resources.NoRecoverableDevicesFound));
                // Once both passes have found nothing, the dialog closes without a result after
                // the user dismisses the message.
                Close();
            }
        } );
    }

    protected override async Task<bool> VerifyRemoteSource()
    {
        // Reads the base-class values ModelType, FromVersion and HwRevision, which by this point
        // come after SetDevice has run in the discovery handler.
        VersionChecker.NewVersionResult checkResult = await VersionChecker.CheckFirmwareVersionAsync(ModelType, FromVersion, HwRevision);
        
        // Encountered error?
        bool canUpdate = true;
        if (checkResult.Error != null)
        {
            string friendlyMsg = checkResult.Error.Message;
            // An HttpRequestException is replaced by a localized connection hint, while any other
            // error shows its own message.
            if (checkResult.Error is System.Net.Http.HttpRequestException) friendlyMsg = l18n.Resources.PleaseCheckYourInternetConnection;
            await OpenDialog(new MessageDialog(this, friendlyMsg, MessageDialog.DialogIcon.Error));
            canUpdate = false;
        }
        
        // Determine update possible or not
        if (canUpdate)
        {
            ToVersion        = checkResult.LatestVersionBuild;
            // Reached only when the version check reported no error; a null download counts as a
            // failure and asks the user to retry.
            FirmwareFileData = await DownloadFromRepo(checkResult.LatestVersionLink);
            if (FirmwareFileData == null)
            {
                await OpenDialog(new MessageDialog(this, l18n.Resources.CantDownloadFirmwarePleaseRetry));
                return false;
            }
            else
            {
                // UpdateFinished reports this source type in both its success and failure
                // analytics events.
                SourceType = FirmwareSourceType.REMOTE;
                return true;
            }
        }
        return false;
    }
    
    private async void GoToRecover()
    {
        // Progress is reset before the slide is shown, so earlier state from the same layout is
        // cleared.
        LayoutProgress.Reset();
        CarouselSlides.SelectedIndex = PANELID_RECOVER;
        
        // Check for firmware update releases
        if (await VerifyRemoteSource())
        {
            // The updater gets the device set in the discovery handler and the downloaded bytes,
            // and its completion arrives in UpdateFinished.
            Updater.Configure(Device, FirmwareFileData);
            Updater.Start();
        }
        // Close this dialog because no (recovery) update to do
        else
        {
            // A false result covers a failed version check and a failed download, and both cases
            // have already shown their own message.
            Close();
        }
    }
    
    protected override async void UpdateFinished(object sender, FirmwareUpdaterBase.FirmwareUpdateFinishedArgs e)
    {
        // Call from another thread, so need to access UI on main thread.
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // A null Error means the recovery succeeded; both branches close with ResultType OK,
            // and only the boolean tells success (true) from failure (false).
            if (e.Error == null)
            {
                // Fire analytics
                Analytics.LogEvent(App.ANALYTICS_EVENT_FWRESTORE_COMPLETED, new Dictionary<string, object>()
                {
                    { "ToVersion", ToVersion},
                    { "FirmwareSourceType", SourceType},
                });
                    
                await OpenDialog(new MessageDialog(this, l18n.Resources.YourTalmeLiaHasBeenRestored, MessageDialog.DialogIcon.Success));
                Close(new DialogResult(DialogResult.ResultType.OK, true));
            }
            else
            {
                // Fire analytics
                Analytics.LogEvent(App.ANALYTICS_EVENT_FWRESTORE_FAILED, new Dictionary<string, object>()
                {
                    { "ToVersion", ToVersion},
                    { "FirmwareSourceType", SourceType},
                    { "Error", e.Error.ToString()},
                });
                    
                // Show error
                string msg = String.Format(l18n.Resources.AProblemOccurredWithInfo, e.Error.Message);
                await OpenDialog(new MessageDialog(this, msg, MessageDialog.DialogIcon.Error));
                Close(new DialogResult(DialogResult.ResultType.OK, false));
            }
        } );
    }
    
    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private class ModelTypesItem
    {
        public SparkDevice.SparkModelType Type { get; set; }

        public ModelTypesItem(SparkDevice.SparkModelType type)
        {
            Type = type;
        }

        /// <summary>
        /// The display text is the description of the enum value as returned by
        /// Utils.GetEnumDescription.
        /// </summary>
        public string DisplayValue => Utils.GetEnumDescription(Type);
    }

    private class HardwareRevisionItem
    {
        public uint Revision { get; set; }

        public HardwareRevisionItem(uint revision)
        {
            Revision = revision;
        }

        public string DisplayValue
        {
            get
            {
                // Matches the revision 0 entry that OnOpened appends last.
                if (Revision == 0) return l18n.Resources.Unknown;
                return Revision.ToString();
            }
        }
    }
}
