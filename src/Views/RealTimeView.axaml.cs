/*
 * Shows live engine data for the connected device: on entry the view subscribes to device events,
 * binds the chart to the shared engine view model, switches the device's datamonitor on and fills
 * an info panel with timing map, rev limiter and feature states. Incoming messages are posted to
 * the UI thread. Engine state and rpm/timing messages update their own text, while rev limiter and
 * map change messages rebuild the whole info panel. Timing map and sensor data are fetched through
 * command processors whose completion handlers also post back to the UI thread. OnEntered and
 * OnExiting must be paired, or event handlers are added more than once.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Avalonia.Threading;
using LiveChartsCore.Kernel.Sketches;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.l18n;

namespace TalmeLia.Views;

public partial class RealTimeView : BaseView
{
    public RealTimeView() : base()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Assigns the collections held by App.ENGINE_VIEWMODEL rather than building new ones, so the
    /// chart draws whatever the view model keeps updating. It runs on every entry.
    /// </summary>
    private void SetupPlot()
    {
        RealTimePlot.Series = App.ENGINE_VIEWMODEL.Series;
        RealTimePlot.Sections = App.ENGINE_VIEWMODEL.Sections;
        RealTimePlot.XAxes = App.ENGINE_VIEWMODEL.XAxes;
        RealTimePlot.YAxes = App.ENGINE_VIEWMODEL.YAxes;
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.RealTimeView;
    }

    /// <summary>
    /// Subscribed only between OnEntered and OnExiting, so a device that connects while the view is
    /// open starts streaming without the view being re-entered.
    /// </summary>
    private void AppState_DeviceConnected(object? sender, AppState.DeviceConnectedEventArgs e)
    {
        ClientApi.SetDatamonitor(DatamonitorState.ON);
    }

    public override void OnEntered()
    {
        base.OnEntered();
        // These subscriptions are removed in OnExiting. Entering again without exiting would
        // subscribe each handler a second time.
        AppState.DeviceMessageReceived += AppState_DeviceMessageReceived;
        AppState.DeviceConnected += AppState_DeviceConnected;
        SetupPlot();
        var device = AppState.ConnectedDevice;
        if (device is not null)
        {
            // The starting engine state comes from the device's cached state. Later changes arrive
            // as engine state messages.
            SetEngineState(device.State.CurrentEngineState == EngineState.ON);
            ClientApi.SetDatamonitor(DatamonitorState.ON);
        }
        // Resets the readout to 0 rpm and the "-,-°" timing placeholder until the first rpm/timing
        // message arrives.
        SetRpmTimingState(0, 0);
        SetInfoPanel();
        // Comparing with true hides the logger indicator when there is no device, because the
        // null-conditional chain then yields null.
        LayoutLoggerActive.IsVisible = device?.State.CurrentLogRecordState.IsRunning == true;
    }

    public override async Task<bool> OnExiting()
    {
        // When the base returns true, this returns at once and leaves the subscriptions and the
        // datamonitor as they were.
        if (await base.OnExiting())
            return true;

        // The OFF command is sent only when a device is connected, but the handlers are removed
        // either way.
        if (AppState.ConnectedDevice is not null)
        {
            ClientApi.SetDatamonitor(DatamonitorState.OFF);
        }
        AppState.DeviceMessageReceived -= AppState_DeviceMessageReceived;
        AppState.DeviceConnected -= AppState_DeviceConnected;
        return false;
    }

    /// <summary>
    /// Rebuilds the panel from the device's cached state and does nothing when no device is
    /// connected. It runs on entry, on rev limiter and map change messages, and again after a
    /// missing timing map has been fetched.
    /// </summary>
    private void SetInfoPanel()
    {
        var device = AppState.ConnectedDevice;
        if (device is null)
            return;

        uint mapTimingId = device.State.CurrentMapIds[MapType.MAP_TIMING];
        // A map id of 0 selects the no-map text. For example, id 5 with a static angle of 10 gives
        // the formatted map-id text followed by " (", the static timing label, ": 10°)".
        TextInfoTimingMapId.Text = (mapTimingId == 0 ? l18n.Resources.NoTimingMap : string.Format(l18n.Resources.TimingMapId, mapTimingId)) + " (" + l18n.Resources.StaticTiming + ": " + device.State.StaticTimingAngle.ToString() + "°)";

        // Stays 0 when there is no timing map or the map is not cached yet, and 0 hides the
        // limiter row below.
        uint revLimiter = 0;
        if (mapTimingId != 0)
        {
            var cachedTimingMap = device.State.GetCurrentMap(MapType.MAP_TIMING);
            // An uncached map is requested from the device. The limiter shows as off for now, and
            // OnMapShown rebuilds the panel once the request succeeds.
            if (cachedTimingMap is null)
            {
                var showProcessor = new ShowTimingMapCommandProcessor(mapTimingId);
                showProcessor.CommandCompleted += OnMapShown;
                showProcessor.Start();
            } else {
                // The cast throws InvalidCastException if the map cached under MAP_TIMING is not a
                // TimingMap.
                revLimiter = ((TimingMap)cachedTimingMap).RpmLimit;
            }
        }

        // The view model also receives 0, so a limiter from an earlier call is cleared.
        App.ENGINE_VIEWMODEL.SetLimiter(revLimiter);
        if (revLimiter == 0)
        {
            // Each feature block below follows the same pattern. An unsupported feature only hides
            // its row. A supported but disabled feature hides its row and still sets the off text
            // and the FeatureOff class. An enabled feature shows its row with the on text and the
            // FeatureOn class.
            LayoutInfoRevLimiter.IsVisible = false;
            TextInfoRevLimiter.Text = l18n.Resources.RevLimiterOff;
            TextInfoRevLimiter.Classes.Remove("FeatureOn");
            TextInfoRevLimiter.Classes.Add("FeatureOff");
        }
        else
        {
            LayoutInfoRevLimiter.IsVisible = true;
            TextInfoRevLimiter.Text = string.Format(l18n.Resources.RevLimiterActiveWithValue, revLimiter);
            TextInfoRevLimiter.Classes.Add("FeatureOn");
            TextInfoRevLimiter.Classes.Remove("FeatureOff");
        }

        if (device.SupportsQuickShift())
        {
            if (!device.State.QuickShift.Enabled)
            {
                LayoutInfoQuickShift.IsVisible = false;
                TextInfoQuickShift.Text = l18n.Resources.QuickShiftIsOff;
                TextInfoQuickShift.Classes.Remove("FeatureOn");
                TextInfoQuickShift.Classes.Add("FeatureOff");
            }
            else
            {
                LayoutInfoQuickShift.IsVisible = true;
                TextInfoQuickShift.Text = l18n.Resources.QuickShiftIsOn;
                TextInfoQuickShift.Classes.Add("FeatureOn");
                TextInfoQuickShift.Classes.Remove("FeatureOff");
            }
        }
        else
        {
            LayoutInfoQuickShift.IsVisible = false;
        }

        if (device.SupportsMapSwitch())
        {
            MapSwitchConfiguration mapSwitch = device.State.MapSwitch;
            if (!mapSwitch.Enabled)
            {
                LayoutInfoHandleBarSwitch.IsVisible = false;
                TextInfoHandleBarSwitch.Text = l18n.Resources.HandlebarMapSwitchIsOff;
                TextInfoHandleBarSwitch.Classes.Remove("FeatureOn");
                TextInfoHandleBarSwitch.Classes.Add("FeatureOff");
            }
            else
            {
                LayoutInfoHandleBarSwitch.IsVisible = true;
                TextInfoHandleBarSwitch.Text = string.Format(l18n.Resources.HandlebarMapSwitchIsOnWithIds, mapSwitch.FirstMapId, mapSwitch.SecondMapId);
                TextInfoHandleBarSwitch.Classes.Add("FeatureOn");
                TextInfoHandleBarSwitch.Classes.Remove("FeatureOff");
            }
        }
        else
        {
            LayoutInfoHandleBarSwitch.IsVisible = false;
        }

        if (device.SupportsLaunchControl())
        {
            if (!device.State.LaunchCtrl.Enabled)
            {
                LayoutInfoLaunchCtrl.IsVisible = false;
                TextInfoLaunchCtrl.Text = l18n.Resources.LaunchCtrlIsOff;
                TextInfoLaunchCtrl.Classes.Remove("FeatureOn");
                TextInfoLaunchCtrl.Classes.Add("FeatureOff");
            }
            else
            {
                LayoutInfoLaunchCtrl.IsVisible = true;
                TextInfoLaunchCtrl.Text = l18n.Resources.LaunchCtrlIsOn;
                TextInfoLaunchCtrl.Classes.Add("FeatureOn");
                TextInfoLaunchCtrl.Classes.Remove("FeatureOff");
            }
        }
        else
        {
            LayoutInfoLaunchCtrl.IsVisible = false;
        }

        if (device.SupportsPowervalve())
        {
            if (!device.State.PowerValve.Enabled)
            {
                LayoutInfoPowerValve.IsVisible = false;
                TextInfoPowerValve.Text = l18n.Resources.PowerValveIsOff;
                TextInfoPowerValve.Classes.Remove("FeatureOn");
                TextInfoPowerValve.Classes.Add("FeatureOff");
            }
            else
            {
                LayoutInfoPowerValve.IsVisible = true;
                var pvType = device.State.PowerValve.Type;
                var pvMap = device.State.GetCurrentMap(MapType.MAP_POWERVALVE);
                // The map id is shown only when the valve is map-activated, the map is cached and
                // its id is nonzero. Otherwise only the valve type is shown.
                if (device.GetPowerValveActivationType(pvType) == SparkDevice.PowerValveActivationType.POWERVALVE_ACTIVATION_MAP && pvMap is not null && pvMap.Id != 0)
                {
                    TextInfoPowerValve.Text = string.Format(l18n.Resources.PowerValveIsOnWithTypeMapId, Utils.GetEnumDescription(pvType), pvMap.Id);
                }
                else
                {
                    TextInfoPowerValve.Text = string.Format(l18n.Resources.PowerValveIsOnWithType, Utils.GetEnumDescription(pvType));
                }
                TextInfoPowerValve.Classes.Add("FeatureOn");
                TextInfoPowerValve.Classes.Remove("FeatureOff");
            }
        }
        else
        {
            LayoutInfoPowerValve.IsVisible = false;
        }
        if (device.SupportsPowerjet())
        {
            if (!device.State.PowerJet.Enabled)
            {
                LayoutInfoPowerJet.IsVisible = false;
                TextInfoPowerJet.Text = l18n.Resources.PowerJetIsOff;
                TextInfoPowerJet.Classes.Remove("FeatureOn");
                TextInfoPowerJet.Classes.Add("FeatureOff");
            }
            else
            {
                LayoutInfoPowerJet.IsVisible = true;
                TextInfoPowerJet.Text = l18n.Resources.PowerJetIsOn + " (" + Utils.GetEnumDescription(device.State.PowerJet.ActivationMode) + ")";
                TextInfoPowerJet.Classes.Add("FeatureOn");
                TextInfoPowerJet.Classes.Remove("FeatureOff");
            }
        }
        else
        {
            LayoutInfoPowerJet.IsVisible = false;
        }

        if (device.SupportsWaterPump())
        {
            if (!device.State.WaterPump.Enabled)
            {
                LayoutInfoWaterPump.IsVisible = false;
                TextInfoWaterPump.Text = l18n.Resources.WaterPumpIsOff;
                TextInfoWaterPump.Classes.Remove("FeatureOn");
                TextInfoWaterPump.Classes.Add("FeatureOff");
            }
            else
            {
                LayoutInfoWaterPump.IsVisible = true;
                TextInfoWaterPump.Text = string.Format(l18n.Resources.WaterPumpIsOnWithType, Utils.GetEnumDescription(device.State.WaterPump.ActivationMode));
                TextInfoWaterPump.Classes.Add("FeatureOn");
                TextInfoWaterPump.Classes.Remove("FeatureOff");
            }
        }
        else
        {
            LayoutInfoWaterPump.IsVisible = false;
        }

        if (device.SupportsLogging() && device.State.CurrentLogRecordState.IsRunning)
        {
            LayoutInfoLogger.IsVisible = true;
        }
        else
        {
            LayoutInfoLogger.IsVisible = false;
        }
        // Only battery-operated devices not on a UsbCommunicator get a sensor request. The battery
        // row keeps its previous visibility until SensorsReceived makes it visible.
        if (device.IsBatteryOperated() && AppState.CurrentCommunicator is not ConnectedDevice.NET.Communication.UsbCommunicator)
        {
            var getSensorsCommandProcessor = new GetSensorsCommandProcessor();
            getSensorsCommandProcessor.CommandCompleted += SensorsReceived;
            getSensorsCommandProcessor.Start();
        }
        else
        {
            LayoutInfoBattery.IsVisible = false;
        }
    }

    private void OnMapShown(object? sender, CommandProcessor<ShowMapCommandProcessor.ShowMapCommandResultData>.CommandCompletedEventArgs e)
    {
        // A failed request leaves the map uncached, and a rebuild would only request it again.
        if (HandleCommandProcessorResult(e))
            return;

        // Post queues the rebuild on the UI thread because SetInfoPanel touches controls.
        Dispatcher.UIThread.Post(() =>
        {
            SetInfoPanel();
        });
    }

    private void SensorsReceived(object? sender, CommandProcessor<GetSensorsCommandProcessor.GetSensorsCommandResultData>.CommandCompletedEventArgs e)
    {
        if (HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            // The null-forgiving operator relies on HandleCommandProcessorResult having returned
            // false for a successful result. With "F1" a reading of 12.34 becomes 12.3, with the
            // separator taken from App.FLOAT_FORMAT_1.
            var sensors = e.Result!.Sensors;
            TextBatteryLevel.Text = string.Format(l18n.Resources.BatteryLevelVoltage, sensors.BoardVin.ToString("F1", App.FLOAT_FORMAT_1));
            // The warning follows the device's stored battery state, not the voltage just read.
            // A device that disconnected before the posted action runs leaves the panel alone.
            if (AppState.ConnectedDevice is null)
                return;
            if (AppState.ConnectedDevice.State.CurrentBatteryState != BatteryState.OK)
                TextBatteryLevel.Classes.Add("Warning");
            else
                TextBatteryLevel.Classes.Remove("Warning");
            LayoutInfoBattery.IsVisible = true;
        });
    }

    private void AppState_DeviceMessageReceived(object? sender, AppState.DeviceMessageReceivedEventArgs e)
    {
        // Messages that arrive before the view is initialized are dropped, not queued.
        if (!IsInitialized)
            return;

        Dispatcher.UIThread.Post(() =>
        {
            // Only these four message types are handled. Any other message is ignored.
            if (e.Message is DatamonitorInfoEngineStateMessage engineStateMessage)
            {
                SetEngineState(engineStateMessage.State == EngineState.ON);
                return;
            }
            if (e.Message is DatamonitorInfoRpmTimingMessage rpmTimingMessage)
            {
                SetRpmTimingState(rpmTimingMessage.Rpm, rpmTimingMessage.TimingAngle);
                return;
            }
            if (e.Message is DatamonitorInfoRevLimiterMessage)
            {
                SetInfoPanel();
                return;
            }
            if (e.Message is DatamonitorInfoMapChangeMessage)
            {
                SetInfoPanel();
                return;
            }
        });
    }

    private void RealTimePlot_PointerWheelChanged(object? sender, Avalonia.Input.PointerWheelEventArgs e)
    {
        // Marking the wheel event handled stops it from reaching handlers further along the route
        // that skip handled events.
        e.Handled = true;
    }

    /// <summary>
    /// The shutdown hint appears only while the engine runs, which matches the guard in
    /// EngineStatus_Clicked.
    /// </summary>
    private void SetEngineState(bool on)
    {
        if (on)
        {
            TextEngineStatus.Text = l18n.Resources.EngineIsRunning;
            ImageEngineOn.IsVisible = true;
            ImageEngineOff.IsVisible = false;
            TextEngineShutdown.IsVisible = true;
        }
        else
        {
            TextEngineStatus.Text = l18n.Resources.EngineIsOff;
            ImageEngineOn.IsVisible = false;
            ImageEngineOff.IsVisible = true;
            TextEngineShutdown.IsVisible = false;
        }
    }

    private void SetRpmTimingState(int rpm, decimal timing)
    {
        // Integer division and multiplication round the value toward zero to a multiple of 10. For
        // example, 1237 becomes 123 and then 1230, and -15 becomes -10.
        rpm = rpm / 10;
        rpm = rpm * 10;
        TextRpmValue.Text = rpm.ToString();
        // A timing of exactly 0 shows the placeholder. Any other value gets one decimal, so 12.34
        // shows as 12.3°.
        TextTimingValue.Text = timing == 0 ? "-,-°" : timing.ToString("F1", App.FLOAT_FORMAT_1) + "°";
    }

    /// <summary>
    /// Returns without a dialog when there is no device, the cached engine state is not ON, or the
    /// device cannot turn its engine off. No completion handler is attached to the processor, so
    /// the display changes only through later engine state messages.
    /// </summary>
    public async void EngineStatus_Clicked(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        var device = AppState.ConnectedDevice;
        if (device is null || device.State.CurrentEngineState != EngineState.ON || !device.SupportsEngineTurnOff())
            return;

        var result = await AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, l18n.Resources.TurnOffTheEngineConfirm, MessageDialog.DialogIcon.QUESTION, MessageDialog.DialogButtonType.No, MessageDialog.DialogButtonType.Yes));
        // Any result other than YES, including closing the dialog, cancels the command.
        if (result.Type != SparkLibrary.NET.Dialogs.DialogResult.ResultType.YES)
            return;

        var processor = new TurnOffEngineCommandProcessor();
        processor.Start();
    }

    public async void ButtonRevLimiter_Clicked(object? sender, Avalonia.Input.TappedEventArgs e)
    {
    }

    public void ButtonRaceView_Click(object? sender, RoutedEventArgs e)
    {
    }

    public void ButtonPlotResetScroll_Click(object? sender, Avalonia.Input.TappedEventArgs e)
    {
    }

    public void ButtonPlotResetScroll_Click(object? sender, RoutedEventArgs e)
    {
    }

    public void ButtonGoToLogger_Click(object? sender, RoutedEventArgs e)
    {
        // Mobile platforms open the logger configuration view, and other platforms open the log
        // viewer.
        if (Utils.IsRunningOnMobile())
            Navigate(new Datalogger.DataloggerConfigurationView());
        else  Navigate(new Datalogger.DataloggerViewerView());
    }

    public override void Dispose()
    {
        // Sends OFF even when no device is connected, unlike OnExiting, and removes no event
        // handlers.
        ClientApi.SetDatamonitor(DatamonitorState.OFF);
        base.Dispose();
    }

    /// <summary>
    /// Opens the editor on the device's cached timing map, and does nothing while there is no
    /// device or the map is not cached.
    /// </summary>
    private void LayoutInfoTimingMap_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        var device = AppState.ConnectedDevice;
        var timingMap = device?.State.GetCurrentMap(MapType.MAP_TIMING);
        if (device is not null && timingMap is not null)
        {
            Navigate(new Maps.Timing.TimingMapEditorView(new System.Collections.Generic.Dictionary<string, object>{
                { Maps.Timing.TimingMapEditorView.PARAM_KEY_MAPID, timingMap.Id },
                { Maps.Timing.TimingMapEditorView.PARAM_KEY_MAPSOURCE, "DEVICE" }
            }));
        }
    }

    /// <summary>
    /// Goes to the same editor as the timing map row, since the rev limiter value comes from the
    /// timing map.
    /// </summary>
    private void LayoutInfoRevLimiter_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        var device = AppState.ConnectedDevice;
        var timingMap = device?.State.GetCurrentMap(MapType.MAP_TIMING);
        if (device is not null && timingMap is not null)
        {
            Navigate(new Maps.Timing.TimingMapEditorView(new System.Collections.Generic.Dictionary<string, object>{
                { Maps.Timing.TimingMapEditorView.PARAM_KEY_MAPID, timingMap.Id },
                { Maps.Timing.TimingMapEditorView.PARAM_KEY_MAPSOURCE, "DEVICE" }
            }));
        }
    }

    /// <summary>
    /// The handlebar switch and launch control rows both open the same view.
    /// </summary>
    private void LayoutInfoHandleBarSwitch_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        Navigate(new Timing.MapSwitchLaunchCtrlView());
    }

    private void LayoutInfoLaunchCtrl_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        Navigate(new Timing.MapSwitchLaunchCtrlView());
    }

    private void LayoutInfoQuickShift_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        Navigate(new ConfigurationView());
    }

    private void LayoutInfoPowerValve_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        Navigate(new Maps.Powervalve.PowervalveView());
    }

    private void LayoutInfoPowerJet_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        Navigate(new Maps.Powerjet.PowerjetConfigurationView());
    }

    private void LayoutInfoWaterPump_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        Navigate(new Actuators.WaterPumpConfigurationView());
    }

    private void LayoutInfoLogger_Tapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
    }
}
