/*
 * Loads the connected device's water pump settings into this view's controls when the view is
 * entered, and sends the user's edits back to the device as a water pump command. OnEntered fills
 * the mode combo and the enable and PWM fields, then clears IsChanged. Choosing a mode shows or
 * hides the PWM layout and marks the view changed. Saving starts a command processor, and its
 * completion callback clears IsChanged and shows a confirmation on the UI thread.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Models;
using System.Collections.Generic;

namespace TalmeLia.Views.Actuators;

public partial class WaterPumpConfigurationView : BaseView
{
    public WaterPumpConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.WaterPump;
    }

    public override void OnEntered()
    {
        base.OnEntered();

        // With no connected device, the controls keep whatever values they held before.
        if (AppState.ConnectedDevice == null)
            return;

        // Populate combo selectors
        List<SparkDevice.WaterPumpActivationMode> activationModes = [SparkDevice.WaterPumpActivationMode.WATERPUMP_ACTIVATION_ALWAYSON, SparkDevice.WaterPumpActivationMode.WATERPUMP_ACTIVATION_PWM];
        // Clearing first keeps repeated entries into the view from adding the same modes again.
        ComboModes.Items.Clear();
        foreach (var activationMode in activationModes)
        {
            ActivationModeItem item = new ActivationModeItem(activationMode);
            ComboModes.Items.Add(item);
            // If the device's mode matches neither listed mode, no item is selected.
            if (AppState.ConnectedDevice.State.WaterPump.ActivationMode == activationMode)
            {
                ComboModes.SelectedItem = item;
            }
        }

        ActivateHandlers = false;
        ToggleEnable.IsChecked = AppState.ConnectedDevice.State.WaterPump.Enabled;
        FieldPwmTempMin.Value = AppState.ConnectedDevice.State.WaterPump.PwmTemperatureMin;
        FieldPwmTempMax.Value = AppState.ConnectedDevice.State.WaterPump.PwmTemperatureMax;
        FieldPwmDutyMin.Value = AppState.ConnectedDevice.State.WaterPump.PwmDutyMin;
        FieldPwmDutyMax.Value = AppState.ConnectedDevice.State.WaterPump.PwmDutyMax;
        ActivateHandlers = true;

        // Reset last, because selecting the device's mode above fires ComboModes_SelectionChanged,
        // which sets IsChanged to true.
        IsChanged = false;
    }

    private void ComboModes_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (ComboModes.SelectedItem is not ActivationModeItem selectedItem)
            return;

        SparkDevice.WaterPumpActivationMode activationMode = selectedItem.Mode;

        LayoutPwm.IsVisible = activationMode == SparkDevice.WaterPumpActivationMode.WATERPUMP_ACTIVATION_PWM;

        IsChanged = true;
    }

    private void ButtonSave_Tapped(object? sender, TappedEventArgs e)
    {
        // The numeric casts truncate toward zero, so a field value of 35.7 is sent as 35.
        SparkDevice.WaterPumpActivationMode activationMode = ((ActivationModeItem)ComboModes.SelectedItem!).Mode;
        SetFuelWaterPumpCommandProcessor commandProcessor = new SetFuelWaterPumpCommandProcessor(
            SparkDevice.PumpType.PUMP_TYPE_WATER,
            ToggleEnable.IsChecked!.Value,
            activationMode,
            (int)(FieldPwmTempMin.Value!.Value),
            (int)(FieldPwmTempMax.Value!.Value),
            (uint)(FieldPwmDutyMin.Value!.Value),
            (uint)(FieldPwmDutyMax.Value!.Value)
        );
        // Subscribing before Start ensures the completion event cannot fire before the handler is
        // attached.
        commandProcessor.CommandCompleted += ConfigurationApplied;
        commandProcessor.Start();
    }

    private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // When the shared handler returns true, the success steps below are skipped.
        if (HandleCommandProcessorResult<CommandResultData>(e))
            return;

        // The completion may arrive off the UI thread, so the control and dialog updates are
        // posted to it.
        Dispatcher.UIThread.Post(() =>
        {
            IsChanged = false;
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
        });
    }

    class ActivationModeItem
    {
        public SparkDevice.WaterPumpActivationMode Mode;

        public string DisplayName => l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Mode))!;

        public ActivationModeItem(SparkDevice.WaterPumpActivationMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// The combo shows this text, which is the localized resource named by the mode's enum
        /// description.
        /// </summary>
        public override string ToString()
        {
            return l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Mode))!;
        }
    }

}
