/*
 * Shows the connected device's knock sensor settings (enable flag, sensitivity and time window)
 * and sends edited values back to the device. On entry, the controls are filled from the device's
 * stored state. Save builds one command holding every sensor's settings: the knock values come
 * from the controls, and all other sensors keep the values already held in device state. When the
 * command completes, the change flag is cleared, the loading dialog is hidden and a confirmation
 * message appears.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;

namespace TalmeLia.Views.Sensors;

public partial class KnockSensorConfigurationView : BaseView
{
	public KnockSensorConfigurationView()
	{
		InitializeComponent();
	}

	public override string GetDisplayName()
	{
		return l18n.Resources.KnockSensor;
	}

	public override void OnEntered()
	{
		base.OnEntered();

		var device = AppState.ConnectedDevice;
		// With no connected device, the controls keep whatever values they already show.
		if (device == null) return;

		// ActivateHandlers is false only while the controls are filled from state, so these
		// assignments stay apart from user edits.
		ActivateHandlers = false;

		ToggleEnable.IsChecked = device.State.KnockSensor.Enabled;
		FieldSensitivity.Value = device.State.KnockSensor.Sensitivity;
		FieldWindow.Value = device.State.KnockSensor.TimeWindow;

		ActivateHandlers = true;
		// Cleared last, so the freshly loaded values count as unchanged.
		IsChanged = false;
	}

	private void ButtonSave_Tapped(object sender, TappedEventArgs e)
	{
		var device = AppState.ConnectedDevice;

		// Other sensors' stored values are resent as they are, so only the knock fields change on
		// the device.
		var setCommand = new SetSensorsCommandProcessor(
			device.State.AirPressureSensor.Enabled,
			device.State.AirPressureSensor.BarmVoltConversion,
			device.State.AirPressureSensor.ScaleMin,
			device.State.AirPressureSensor.ScaleMax,
			device.State.AirPressureSensor.Offset,
			ToggleEnable.IsChecked.Value,
			(uint) FieldSensitivity.Value.Value,
			(uint) FieldWindow.Value.Value,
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
			device.State.LambdaSensor.Enabled);
		// Subscribes before the dialog is shown and the command starts, so completion is always
		// observed.
		setCommand.CommandCompleted += ConfigurationApplied;
		AppState.MainView?.ShowLoadingDialog(null);
		setCommand.Start();
	}

	private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
	{
		// A true result ends handling here, leaving the UI steps below unrun.
		if (HandleCommandProcessorResult(e)) return;

		// Posted to the UI thread because it updates view state and dialogs.
		Dispatcher.UIThread.Post(() =>
		{
			IsChanged = false;
			AppState.MainView?.HideLoadingDialog();
			AppState.MainView.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
		});
	}
}
