/*
 * Shows the connected unit's power-jet settings in the form when the screen is entered, and sends
 * the edited values back in one command on Save. OnEntered fills the combo with one item per
 * supported mode pair. It selects the pair that holds the unit's current mode and sets the
 * inverted check by which half of the pair matched. ButtonSave_Tapped turns the pair and the check
 * back into one mode, shows the loading dialog and starts a SetPowerJetCommandProcessor.
 * ConfigurationApplied then hides the dialog on the UI thread and clears IsChanged unless the unit
 * reported a map error.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;

namespace TalmeLia.Views.Maps.Powerjet;

/// <summary>
/// Screen for the power jet: enabled, activation mode (a base mode and its inverted mode),
/// start and stop RPM, TPS range and frequency.
/// </summary>
public partial class PowerjetConfigurationView : BaseView
{
    public PowerjetConfigurationView()
    {
        InitializeComponent();
        // All five numeric fields show whole numbers; the start and stop RPM fields share one
        // limit pair, as do the two TPS fields.
        foreach (NumericUpDown field in new[] { FieldRpmStart, FieldRpmStop, FieldTpsMin, FieldTpsMax, FieldFrequency })
            field.NumberFormat = App.INT_FORMAT;
        FieldRpmStart.Minimum = FieldRpmStop.Minimum = App.POWERJET_RPM_EDIT_MIN;
        FieldRpmStart.Maximum = FieldRpmStop.Maximum = App.POWERJET_RPM_EDIT_MAX;
        FieldTpsMin.Minimum = FieldTpsMax.Minimum = App.POWERJET_TPS_EDIT_MIN;
        FieldTpsMin.Maximum = FieldTpsMax.Maximum = App.POWERJET_TPS_EDIT_MAX;
        FieldFrequency.Minimum = App.POWERJET_FREQUENCY_EDIT_MIN;
        FieldFrequency.Maximum = App.POWERJET_FREQUENCY_EDIT_MAX;
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.PowerJet;
    }

    public override void OnEntered()
    {
        base.OnEntered();

        SparkDevice? device = AppState.ConnectedDevice;
        // With no connected unit, the form keeps whatever it showed before.
        if (device == null)
            return;

        ActivateHandlers = false;
        // The device's mode is either the base or the inverted mode of one supported pair.
        SparkDevice.PowerJetActivationMode mode = device.State.PowerJet.ActivationMode;
        ComboModes.Items.Clear();
        foreach (PowerJetActivationModeStruct modes in device.GetSupportedPowerJetActivationModes())
        {
            ActivationModeItem item = new ActivationModeItem(modes);
            ComboModes.Items.Add(item);
            // If more than one pair matches, the last one in the list stays selected; if none
            // does, nothing is selected and Save does nothing until a mode is chosen.
            if (modes.BaseMode == mode || modes.InvertedMode == mode)
                ComboModes.SelectedItem = item;
        }
        // Example: when the unit's mode equals the InvertedMode of the selected pair, the box is
        // ticked; when it equals the BaseMode, it is cleared.
        CheckInverted.IsChecked = ComboModes.SelectedItem is ActivationModeItem selected && selected.Modes.InvertedMode == mode;
        ToggleEnable.IsChecked = device.State.PowerJet.Enabled;
        // Index 0 of each two-value array is the start or lower bound, and index 1 is the stop or
        // upper bound.
        FieldRpmStart.Value = device.State.PowerJet.ActivationThreshold[0];
        FieldRpmStop.Value = device.State.PowerJet.ActivationThreshold[1];
        FieldTpsMin.Value = device.State.PowerJet.ActivationTps[0];
        FieldTpsMax.Value = device.State.PowerJet.ActivationTps[1];
        FieldFrequency.Value = device.State.PowerJet.ActivationFrequency;
        ActivateHandlers = true;

        // Loading the unit's values is not an edit, so the screen starts out unchanged.
        IsChanged = false;
    }

    private void ButtonSave_Tapped(object? sender, TappedEventArgs e)
    {
        NumericUpDown[] fields = [FieldRpmStart, FieldRpmStop, FieldTpsMin, FieldTpsMax, FieldFrequency];
        // A cleared field has no value to send, so Save does nothing until it is filled again.
        if (ComboModes.SelectedItem is not ActivationModeItem item || fields.Any(f => f.Value == null))
            return;
        // This is the reverse of OnEntered: a ticked box sends the pair's inverted mode, otherwise
        // its base mode.
        SparkDevice.PowerJetActivationMode mode = CheckInverted.IsChecked!.Value ? item.Modes.InvertedMode : item.Modes.BaseMode;

        // This is hidden again in ConfigurationApplied.
        AppState.MainView?.ShowLoadingDialog();
        // decimal.ToUInt32 drops any fraction, so 4500.7 would go out as 4500.
        SetPowerJetCommandProcessor commandProcessor = new SetPowerJetCommandProcessor(mode,
            decimal.ToUInt32(FieldRpmStart.Value!.Value), decimal.ToUInt32(FieldRpmStop.Value!.Value),
            decimal.ToUInt32(FieldTpsMin.Value!.Value), decimal.ToUInt32(FieldTpsMax.Value!.Value),
            decimal.ToUInt32(FieldFrequency.Value!.Value), ToggleEnable.IsChecked!.Value);
        commandProcessor.CommandCompleted += ConfigurationApplied;
        commandProcessor.Start();
    }

    private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // When HandleCommandProcessorResult reports the result as handled, nothing further runs
        // here.
        if (HandleCommandProcessorResult(e))
            return;
        // The UI work is posted to Dispatcher.UIThread because controls may only be touched on
        // that thread.
        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView?.HideLoadingDialog();

            // On a map error, IsChanged stays true.
            if (e.Error is MapErrorException)
            {
                AppState.MainView!.ShowSnackMessage(l18n.Resources.TheMapIsNotDefinedPleaseCreateIt, MainView.SnackBarType.Error);
                return;
            }

            IsChanged = false;
            AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied, MainView.SnackBarType.Good);
        });
    }

    private class ActivationModeItem
    {
        public PowerJetActivationModeStruct Modes;

        /// <summary>
        /// Each pair is listed under the description of its base mode; the inverted variant is
        /// chosen with CheckInverted, not with an item of its own.
        /// </summary>
        public string DisplayName => Utils.GetEnumDescription(Modes.BaseMode);

        public ActivationModeItem(PowerJetActivationModeStruct modes)
        {
            Modes = modes;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
