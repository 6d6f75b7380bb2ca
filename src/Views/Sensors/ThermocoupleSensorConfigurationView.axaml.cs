/*
 * Loads the connected device's thermocouple sensor settings into an enable toggle, a warning
 * checkbox and a numeric warning field, and writes them back on save. OnEntered copies the device
 * state into the controls. Tapping save builds one SetSensorsCommandProcessor that carries every
 * sensor's current values, with only the thermocouple values taken from the controls, then shows a
 * loading dialog and starts it. ConfigurationApplied runs when the command completes and updates
 * the UI.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;

namespace TalmeLia.Views.Sensors;

public partial class ThermocoupleSensorConfigurationView : BaseView
{
    public ThermocoupleSensorConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName() => l18n.Resources.ExhaustGasTemperatureSensor;

    public override void OnEntered()
    {
        base.OnEntered();

        var device = AppState.ConnectedDevice;
        if (device == null) return;

        // The controls are filled while ActivateHandlers is false, and IsChanged is cleared
        // afterwards, so freshly loaded values start out as unchanged.
        ActivateHandlers = false;

        ToggleEnable.IsChecked = device.State.ThermocoupleSensor.Enabled;
        
        // A stored threshold of zero means no warning, so the checkbox starts unchecked.
        CheckWarning.IsChecked = device.State.ThermocoupleSensor.WarningThreshold != 0;
        FieldWarning.Value = device.State.ThermocoupleSensor.WarningThreshold;

        ActivateHandlers = true;
        IsChanged = false;
    }

    private void ButtonSave_Tapped(object? sender, TappedEventArgs e)
    {
        var device = AppState.ConnectedDevice;

        // The warning threshold is the field value truncated to int (850.7 becomes 850), or 0 when
        // the field is empty or the checkbox is cleared.
        var proc = new SetSensorsCommandProcessor(
            device.State.AirPressureSensor.Enabled, device.State.AirPressureSensor.BarmVoltConversion, device.State.AirPressureSensor.ScaleMin, device.State.AirPressureSensor.ScaleMax, device.State.AirPressureSensor.Offset,
            device.State.KnockSensor.Enabled, device.State.KnockSensor.Sensitivity, device.State.KnockSensor.TimeWindow,
            device.State.EngineTemperatureSensor.Enabled, device.State.EngineTemperatureSensor.TMin, device.State.EngineTemperatureSensor.TMax, device.State.EngineTemperatureSensor.RMin, device.State.EngineTemperatureSensor.RMax, device.State.EngineTemperatureSensor.Beta, device.State.EngineTemperatureSensor.T0, device.State.EngineTemperatureSensor.R0, device.State.EngineTemperatureSensor.WarningThreshold, ToggleEnable.IsChecked.Value, CheckWarning.IsChecked == true ? (int)(FieldWarning.Value ?? 0) : 0,
            device.State.LambdaSensor.Enabled);
        // The handler is attached before Start, so a fast completion is not missed.
        proc.CommandCompleted += ConfigurationApplied;
        AppState.MainView?.ShowLoadingDialog();
        proc.Start();
    }

    private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // When HandleCommandProcessorResult returns true, none of the success steps below run.
        if (this.HandleCommandProcessorResult(e))
            return;

        // The control and dialog updates are queued onto Avalonia's UI thread.
        Dispatcher.UIThread.Post(() =>
        {
            IsChanged = false;
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
        });
    }
}
