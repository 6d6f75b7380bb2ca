/*
 * Shows the connected device's details, or a not-connected layout, and is the entry point for
 * connecting and for device maintenance. On entry it subscribes to the AppState connect and
 * disconnect events. On the first entry of an app run, with nothing connected, it tries to
 * reconnect to the last known device. The static FirstTimeConnection flag decides whether the
 * resulting connection navigates to RealTimeView or only refreshes this view. SetGui rebuilds
 * visibility and texts from AppState.ConnectedDevice after every change. Buttons open the connect,
 * PIN, firmware upgrade, self-test and recovery dialogs, or navigate to the offline map editors.
 */
using Avalonia.Interactivity;
using ConnectedDevice.NET;
using static TalmeLia.Defines;
using TalmeLia.Communication.Protocol;
using TalmeLia.Data.Entities;
using TalmeLia.Models;
using TalmeLia.l18n;
using TalmeLia.Views.Dialogs;
using TalmeLia.Views.Dialogs.DeviceConnect;
using TalmeLia.Views.Dialogs.LockPin;
using TalmeLia.Views.Dialogs.SelfTest;
using TalmeLia.Views.Maps.Powervalve;
using TalmeLia.Views.Maps.Timing;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalmeLia.Views
{
    public partial class ConnectedDeviceView : BaseView
    {
        /// <summary>
        /// Parameter key for entering this view. A boolean true value opens the connect dialog,
        /// which also skips the auto-reconnect.
        /// </summary>
        public static readonly string PARAM_OPENCONNECTION = "PARAM_OPENCONNECTION";

        /// <summary>
        /// Static, so it is shared by every instance for the whole app run. While it is true, the
        /// next DeviceConnected navigates to RealTimeView. Any disconnect, the first handled
        /// connect, or an auto-reconnect attempt that leaves nothing connected sets it to false.
        /// </summary>
        private static bool FirstTimeConnection = true;

        /// <summary>
        /// Guards against double subscription, because OnEntered may run more than once and both
        /// OnExiting and Dispose unsubscribe.
        /// </summary>
        private bool eventsSubscribed;

        public ConnectedDeviceView() : this(new Dictionary<string, object>())
        {

        }


        public ConnectedDeviceView(Dictionary<string, object> parameters) : base(parameters)
        {
            InitializeComponent();

            // This is only the app-level default. SetGui narrows it further when a device
            // connected to the app does not support the self-test.
            ButtonSelfTest.IsVisible = App.SupportsDeviceSelfTest();
            LayoutAssistance.IsVisible = App.CanPerformRecover();
        }

        public override string GetDisplayName()
        {
            return l18n.Resources.Device;
        }

        public override void OnEntered()
        {
            base.OnEntered();
            SubscribeEvents();
            SetGui();

            // A missing key or a non-bool value fails the pattern and falls through to the
            // auto-reconnect check.
            if (Parameters.GetValueOrDefault(PARAM_OPENCONNECTION) is bool open && open)
            {
                OpenConnectDialog();
            }
            else if (!Avalonia.Controls.Design.IsDesignMode && FirstTimeConnection && AppState.ConnectedDevice == null)
            {
                // The auto-reconnect runs only outside the designer, once per app run, and only
                // when no device is connected.
                var lastKnownDevice = App.LOCAL_DB.GetLastKnownDevice();

                if (lastKnownDevice != null)
                {
                    try
                    {
                        // The DeviceConnected and DeviceDisconnected handlers normally hide this
                        // dialog. The catch below hides it only when starting the connection
                        // throws.
                        AppState.MainView?.ShowLoadingDialog();

                        var communicator = AppState.SetCurrentCommunicator((InterfaceType)lastKnownDevice.InterfaceType);
                        var device = new SparkDevice(lastKnownDevice);

                        // The connection result is not returned here. It arrives later through
                        // AppState.DeviceConnected, which is handled below.
                        communicator.ConnectToDevice(device, new TalmeLiaMessageParser());
                    }
                    catch (Exception)
                    {
                        AppState.MainView?.HideLoadingDialog();
                    }
                }

                // Cleared when no last known device exists or the connect attempt threw, so the
                // auto-reconnect is not retried. While it runs, it stays set until the connection
                // arrives (or drops), so that connection navigates to RealTimeView.
                FirstTimeConnection = AppState.ConnectedDevice != null;
            }

            // The direct cast throws if the stored value is not a bool, including a null value.
            // The request is removed as it is read, so re-entering the view does not repeat it.
            if (Parameters.Remove("DO_FIRMWARE_UGPRADE", out var doFWUpgrade) && (bool)doFWUpgrade)
            {
                // The handler ignores its event arguments, so passing null is enough to start the
                // same flow as a click.
                ButtonUpgradeFw_Click(this, null);
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await. OnEntered and the button
        /// handler therefore continue without waiting for the dialog.
        /// </summary>
        public async void OpenConnectDialog()
        {
            var result = await AppState.MainView.OpenDialog(new DeviceConnectBase(AppState.MainView), new DialogParams()
            {
                CloseOnClickAway = true
            });

            // Only an OK result shows the snack message. Cancelling or clicking away shows
            // nothing.
            if (result.Type == DialogResult.ResultType.OK)
            {
                AppState.MainView.ShowSnackMessage(l18n.Resources.DeviceConnected, MainView.SnackBarType.Good);
            }
        }

        public override async Task<bool> OnExiting()
        {
            // If the base view vetoes leaving, the view stays, so the event subscriptions are
            // kept.
            bool cancel = await base.OnExiting();

            if (cancel)
            {
                return true;
            }

            UnsubscribeEvents();
            return false;
        }

        public override void Dispose()
        {
            // If OnExiting has already unsubscribed, the eventsSubscribed flag makes this call a
            // no-op.
            UnsubscribeEvents();
            base.Dispose();
        }

        private void SubscribeEvents()
        {
            if (eventsSubscribed)
            {
                return;
            }

            AppState.DeviceConnected += AppState_DeviceConnected;
            AppState.DeviceDisconnected += AppState_DeviceDisconnected;
            eventsSubscribed = true;
        }

        private void UnsubscribeEvents()
        {
            if (!eventsSubscribed)
            {
                return;
            }

            AppState.DeviceConnected -= AppState_DeviceConnected;
            AppState.DeviceDisconnected -= AppState_DeviceDisconnected;
            eventsSubscribed = false;
        }

        public void ButtonClickToConnect_Clicked(object sender, RoutedEventArgs e)
        {
            OpenConnectDialog();
        }

        public void ButtonTimingMapsEditor_Click(object sender, RoutedEventArgs e)
        {
            // The "LOCAL" map source opens the editor on local maps, which is why these buttons
            // sit outside the connected layout logic.
            Navigate(new TimingMapEditorView(new Dictionary<string, object>() { { TimingMapEditorView.PARAM_KEY_MAPSOURCE, "LOCAL" } }), false);
        }

        public void ButtonPowervalveMapsEditor_Click(object sender, RoutedEventArgs e)
        {
            Navigate(new PowervalveMapEditorView(new Dictionary<string, object>() { { PowervalveMapEditorView.PARAM_KEY_MAPSOURCE, "LOCAL" } }), false);
        }

        private void AppState_DeviceConnected(object sender, AppState.DeviceConnectedEventArgs e)
        {
            // The handler body is posted to the UI thread because it touches controls and
            // navigates.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                AppState.MainView?.HideLoadingDialog();
                AppState.MainView?.CheckNewFirmwareUpdate();

                // Only the first connection of the run, such as the auto-reconnect, moves to
                // RealTimeView. Clearing the flag first makes later connections only refresh this
                // view.
                if (FirstTimeConnection)
                {
                    FirstTimeConnection = false;
                    Navigate(new RealTimeView(), false);
                }
                else
                {
                    SetGui();
                }
            });
        }

        private void AppState_DeviceDisconnected(object sender, AppState.DeviceDisconnectedEventArgs e)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // After any disconnect, a later connection stays on this view instead of
                // navigating away.
                FirstTimeConnection = false;
                AppState.MainView?.HideLoadingDialog();
                SetGui();
            });
        }

        private void SetGui()
        {
            // A null device shows the not-connected layout and skips all device fields. Only the
            // offline editor visibility is still updated.
            SparkDevice device = AppState.ConnectedDevice;

            LayoutConnected.IsVisible = device != null;
            LayoutNotConnected.IsVisible = device == null;

            if (device != null)
            {
                TextDeviceModel.Text = device.ModelName;
                TextDeviceName.Text = device.DisplayName;

                TextDeviceInfoModel.Text = device.ModelName;
                TextDeviceInfoFwVersion.Text = device.FirmwareVersion;
                TextDeviceInfoSerial.Text = device.Serial;
                TextDeviceInfoHwRevision.Text = device.HardwareRevision;

                // Both the app and the device must support the self-test, so this overrides the
                // default set in the constructor.
                ButtonSelfTest.IsVisible = App.SupportsDeviceSelfTest() && device.SupportsBist();
                ButtonSetPin.IsVisible = device.SupportsLockPin();
                // The same button toggles the action: it shows Remove PIN when the device already
                // has a PIN set.
                ButtonSetPin.Content = device.HasPinSet ? l18n.Resources.RemovePin : l18n.Resources.SetPin;

                // The device is looked up by serial in the local database to read the result of
                // the last firmware check.
                var localDeviceInfo = App.LOCAL_DB.GetKnownDevice(device.Serial);

                // An unknown device or a null flag both count as no new version.
                if (localDeviceInfo?.LastFirmwareCheckResult_IsNewVersion ?? false)
                {
                    ButtonUpgradeFw.Content = l18n.Resources.NewVersionAvailable;
                    ButtonUpgradeFw.Classes.Add("Warning");
                }
            }

            LayoutOfflineEditors.IsVisible = App.SupportsOfflineEditors();
        }

        private void ButtonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // The view does not update itself here. It refreshes when AppState raises
            // DeviceDisconnected.
            AppState.CurrentCommunicator.DisconnectFromDevice(null);
        }

        private void ButtonOpenManual_Click(object sender, RoutedEventArgs e)
        {
            var device = AppState.ConnectedDevice;
            Utils.OpenWebLink(this, device.GetOnlineManualUrl());
            // The analytics event records the device model name under the key "DeviceType".
            Analytics.LogEvent(App.ANALYTICS_EVENT_MANUAL_OPEN, new Dictionary<string, object>() { { "DeviceType", device.ModelName } });
        }

        private async void ButtonSetPin_Click(object sender, RoutedEventArgs e)
        {
            // After an OK result, SetGui refreshes the PIN button label, because HasPinSet may
            // have changed.
            DialogResult result = await AppState.MainView.OpenDialog(new SetPinDialog(AppState.MainView));

            if (result.Type == DialogResult.ResultType.OK)
            {
                // The constant patterns also reject null or other result data.
                if (result.Data is SetPinDialog.SetPinResult.PIN_SET)
                {
                    AppState.MainView.ShowSnackMessage(l18n.Resources.PinHasBeenSet);
                }
                else if (result.Data is SetPinDialog.SetPinResult.PIN_REMOVED)
                {
                    AppState.MainView.ShowSnackMessage(l18n.Resources.PinHasBeenRemoved);
                }

                SetGui();
            }
        }

        private  void ButtonUpgradeFw_Click(object sender, RoutedEventArgs e)
        {
            // Mobile uses the over-the-air dialog when the device supports it, otherwise a
            // desktop-only warning. Desktop uses the USB dialog.
            SparkDevice device = AppState.ConnectedDevice;

            if (Utils.IsRunningOnMobile())
            {
                if (device.SupportsOtaFirmwareUpgrade())
                {
                    // The upgrade dialogs are not awaited. Click-away is disabled so they cannot
                    // be dismissed by clicking outside.
                    AppState.MainView.OpenDialog(new FirmwareUpgradeDialogBle(AppState.MainView, AppState.ConnectedDevice), new DialogParams()
                    {
                        CloseOnClickAway = false
                    });
                }
                else
                {
                    AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, l18n.Resources.ThisFeatureIsCurrentlySupportedOnDesktop, MessageDialog.DialogIcon.Warn));
                }
            }
            else if (Utils.IsRunningOnDesktop())
            {
                // Any interface other than NONE or USB shows the USB warning and stops. With USB
                // or no communicator, the USB upgrade dialog opens.
                if (AppState.CurrentCommunicatorInterface != InterfaceType.NONE && AppState.CurrentCommunicatorInterface != InterfaceType.USB)
                {
                    AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, l18n.Resources.PleaseConnectTheDeviceToUsbToContinue, MessageDialog.DialogIcon.Warn));
                    return;
                }

                AppState.MainView.OpenDialog(new FirmwareUpgradeDialogUsb(AppState.MainView, AppState.ConnectedDevice), new DialogParams()
                {
                    CloseOnClickAway = false
                });
            }
        }

        private void ButtonDoSelfTest_Click(object sender, RoutedEventArgs e)
        {
            // Click-away is disabled so the running self-test cannot be closed by clicking
            // outside.
            AppState.MainView.OpenDialog(new SelfTestDialog(AppState.MainView), new DialogParams()
            {
                CloseOnClickAway = false
            });
        }

        private void ButtonRestoreUnit_OnClick(object sender, RoutedEventArgs e)
        {
            // The recovery dialog receives no device, unlike the firmware upgrade dialogs.
            // Click-away is disabled here as well.
            AppState.MainView.OpenDialog(new FirmwareRecoverDialog(AppState.MainView), new DialogParams()
            {
                CloseOnClickAway = false
            });
        }
    }
}
