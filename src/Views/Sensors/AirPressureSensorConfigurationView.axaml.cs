/*
 * Shows the connected device's air pressure sensor settings in editable controls and sends them
 * back as a sensor configuration command. On entry the controls are filled from device state. On
 * save, one command carries the edited air pressure values together with the other sensors'
 * current state. When the command completes, the loading dialog closes and a success message
 * appears.
 */
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Models;
using TalmeLia.ViewModels;

namespace TalmeLia.Views.Sensors;

public partial class AirPressureSensorConfigurationView : BaseView
{
    public AirPressureSensorConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.AirPressureSensor;
    }

    public override void OnEntered()
    {
        base.OnEntered();

        var device = AppState.ConnectedDevice;

        // With no connected device the controls keep their old values and IsChanged is not reset.
        if (device == null) return;

        // Handlers are off while the controls are filled. IsChanged is then reset, so the newly
        // loaded values count as unchanged.
        ActivateHandlers = false;

        ToggleEnable.IsChecked = device.State.AirPressureSensor.Enabled;
        // The fields hold decimal values, and saving casts them back to float.
        FieldMvBarConv.Value = (decimal)device.State.AirPressureSensor.BarmVoltConversion;
        FieldScaleMin.Value = (decimal)device.State.AirPressureSensor.ScaleMin;
        FieldScaleMax.Value = (decimal)device.State.AirPressureSensor.ScaleMax;
        FieldOffset.Value = (decimal)device.State.AirPressureSensor.Offset;

        ActivateHandlers = true;

        IsChanged = false;
    }

    private void ButtonSave_Tapped(object? sender, TappedEventArgs e)
    {
        var device = AppState.ConnectedDevice;

        // Only the first five arguments come from this view. The other sensors' settings are
        // copied from device state and resent as they are.
        var processor = new SetSensorsCommandProcessor(
            ToggleEnable.IsChecked.Value,
            (float)FieldMvBarConv.Value!,
            (float)FieldScaleMin.Value!,
            (float)FieldScaleMax.Value!,
            (float)FieldOffset.Value!,
            device.State.KnockSensor.Enabled,
            device.State.KnockSensor.Sensitivity,
            device.State.KnockSensor.TimeWindow,
            device.State.EngineTemperatureSensor.Enabled,
            device.State.EngineTemperatureSensor.TMin,
            device.State.EngineTemperatureSensor.TMax,
            device.State.EngineTemperatureSensor.RMin,
            device.State.EngineTemperatureSensor.RMax,
            device.State.EngineTemperatureSensor.Beta,
            device.State.EngineTemperatureSensor.T0,
            device.State.EngineTemperatureSensor.R0,
            device.State.EngineTemperatureSensor.WarningThreshold,
            device.State.ThermocoupleSensor.Enabled,
            device.State.ThermocoupleSensor.WarningThreshold,
            device.State.LambdaSensor.Enabled
        );

        // The handler is attached before Start so the completion event cannot be missed.
        processor.CommandCompleted += ConfigurationApplied;

        AppState.MainView?.ShowLoadingDialog();

        processor.Start();
    }

    private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // When HandleCommandProcessorResult returns true, the method stops and shows no success
        // message.
        if (HandleCommandProcessorResult(e)) return;

        // The UI changes below are posted to the UI thread.
        Dispatcher.UIThread.Post(() =>
        {
            IsChanged = false;

            AppState.MainView?.HideLoadingDialog();
            AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
        });
    }
}
