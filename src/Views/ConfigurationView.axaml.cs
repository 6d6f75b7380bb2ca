using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;

namespace TalmeLia.Views;

/// <summary>
/// Screen for the engine and ignition configuration: the ignition (stator), its working mode and
/// pulses, the pickup threshold, the advanced values and the multi-purpose pin function. Units of
/// the legacy configuration type only show their configuration, which has no set command.
/// </summary>
public partial class ConfigurationView : BaseView
{
    public ConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.Configuration;
    }

    public override void OnEntered()
    {
        base.OnEntered();

        SparkDevice device = AppState.ConnectedDevice;
        if (device == null)
            return;

        if (device.GetConfigurationType() == SparkDevice.ConfigurationType.LEGACY)
        {
            LayoutStandard.IsVisible = false;
            ButtonSave.IsVisible = false;
            GetCurrentConfigurationCommandProcessor getCommand = new GetCurrentConfigurationCommandProcessor();
            getCommand.CommandCompleted += ConfigurationRead;
            AppState.MainView?.ShowLoadingDialog(null);
            getCommand.Start();
            return;
        }

        ElreToConfiguration config = device.State.CurrentConfiguration as ElreToConfiguration ?? ElreToConfiguration.Default;

        // Writing the fields raises their change events; the flag is off while device values are
        // loaded.
        ActivateHandlers = false;

        // OnEntered runs on every visit, so the lists are rebuilt rather than appended. Selecting
        // the unit's ignition runs ComboIgnitions_SelectionChanged, which fills the modes.
        ComboIgnitions.Items.Clear();
        foreach (EngineIgnition ignition in device.GetSupportedEngineIgnitions())
        {
            IgnitionItem item = new IgnitionItem(ignition);
            ComboIgnitions.Items.Add(item);
            if (config.Ignition?.Id == ignition.Id)
                ComboIgnitions.SelectedItem = item;
        }
        foreach (ModeItem item in ComboModes.Items)
        {
            if (item.Mode == config.WorkingMode)
                ComboModes.SelectedItem = item;
        }

        FieldPulses.Value = config.Pulses;
        FieldMissingPulses.Value = config.MissingPulses;
        FieldTdcPulses.Value = config.TdcPulses;
        FieldSparkAdvancePulses.Value = config.SparkAdvancePulses;

        LayoutPickupThreshold.IsVisible = device.SupportsPickupSensorThreshold();
        int[] pickupRange = device.GetPickupSensitivityRange();
        FieldPickupThreshold.Minimum = pickupRange[0];
        FieldPickupThreshold.Maximum = pickupRange[1];
        FieldPickupThreshold.Value = config.PickupThreshold;

        // Without the advanced configuration the fields stay hidden at the Defines defaults, which
        // are sent.
        LayoutAdvanced.IsVisible = device.SupportsAdvancedConfiguration();
        if (LayoutAdvanced.IsVisible)
        {
            FieldStartupRevolutions.Value = config.StartupRevolutions;
            FieldIgnitionDelay.Value = config.IgnitionDelay;
            FieldCoilDwell.Value = config.IgnitionCoildWd;
        }

        List<SparkDevice.MultiPurposePinFunctionType> pinFunctions = device.GetSupportedMultiPurposePinFunctionTypes();
        LayoutMultiPurposePin.IsVisible = pinFunctions.Count > 0;
        ComboPinFunctions.Items.Clear();
        foreach (SparkDevice.MultiPurposePinFunctionType pinFunction in pinFunctions)
        {
            PinFunctionItem item = new PinFunctionItem(pinFunction);
            ComboPinFunctions.Items.Add(item);
            if (device.State.CurrentMultiPurposePinFunctionType == pinFunction)
                ComboPinFunctions.SelectedItem = item;
        }

        ActivateHandlers = true;
        IsChanged = false;
    }

    private void ComboIgnitions_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (ComboIgnitions.SelectedItem is not IgnitionItem selectedItem)
            return;

        EngineIgnition ignition = selectedItem.Ignition;
        TextRotor.Text = l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(ignition.Rotor));
        LayoutPulses.IsVisible = ignition.MultiPulses;

        // The chosen mode is kept when the new ignition supports it, else its first mode is taken.
        EngineIgnition.WorkingMode? mode = (ComboModes.SelectedItem as ModeItem)?.Mode;
        ComboModes.Items.Clear();
        foreach (EngineIgnition.WorkingMode supportedMode in ignition.SupportedModes)
        {
            ModeItem item = new ModeItem(supportedMode);
            ComboModes.Items.Add(item);
            if (supportedMode == mode || ComboModes.SelectedItem == null)
                ComboModes.SelectedItem = item;
        }

        if (ActivateHandlers)
            IsChanged = true;
    }

    private void ButtonSave_Tapped(object? sender, TappedEventArgs e)
    {
        NumericUpDown[] fields = [FieldPulses, FieldMissingPulses, FieldTdcPulses, FieldSparkAdvancePulses, FieldPickupThreshold, FieldStartupRevolutions, FieldIgnitionDelay, FieldCoilDwell];
        // A cleared field has no value to send, so Save does nothing until it is filled again.
        if (ComboIgnitions.SelectedItem is not IgnitionItem ignitionItem || ComboModes.SelectedItem is not ModeItem modeItem || fields.Any(f => f.Value == null))
            return;

        // The pulse values are sent even for single-pulse ignitions, where their fields are
        // hidden. The XAML limits keep every value at 0 or more, so the uint casts never wrap.
        SetEngineConfigurationCommandProcessor setCommand = new SetEngineConfigurationCommandProcessor(
            ignitionItem.Ignition,
            (uint)modeItem.Mode,
            (uint)FieldPulses.Value!.Value,
            (uint)FieldMissingPulses.Value!.Value,
            (uint)FieldTdcPulses.Value!.Value,
            (uint)FieldSparkAdvancePulses.Value!.Value,
            (uint)FieldPickupThreshold.Value!.Value,
            (uint)FieldStartupRevolutions.Value!.Value,
            (uint)FieldIgnitionDelay.Value!.Value,
            (uint)FieldCoilDwell.Value!.Value);
        setCommand.CommandCompleted += ConfigurationApplied;
        AppState.MainView?.ShowLoadingDialog(null);
        setCommand.Start();
    }

    private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        if (HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            // The pin function has its own command, sent after the engine configuration when it
            // was changed. Its completion comes back here with the state already matching.
            if (ComboPinFunctions.SelectedItem is PinFunctionItem pinItem && pinItem.Type != AppState.ConnectedDevice?.State.CurrentMultiPurposePinFunctionType)
            {
                SetMultiPurposePinFunctionTypeCommandProcessor pinCommand = new SetMultiPurposePinFunctionTypeCommandProcessor(pinItem.Type);
                pinCommand.CommandCompleted += ConfigurationApplied;
                pinCommand.Start();
                return;
            }

            IsChanged = false;
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView?.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
        });
    }

    private void ConfigurationRead(object? sender, CommandProcessor<GetCurrentConfigurationCommandProcessor.GetCurrentConfigurationCommandResultData>.CommandCompletedEventArgs e)
    {
        if (HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView?.HideLoadingDialog();
            TextLegacyConfiguration.Text = e.Result.Config?.Name ?? l18n.Resources.Unknown;
            TextLegacyConfiguration.IsVisible = true;
        });
    }

    class IgnitionItem
    {
        public EngineIgnition Ignition;

        public string DisplayName => Ignition.Name;

        public IgnitionItem(EngineIgnition ignition)
        {
            Ignition = ignition;
        }

        public override string ToString() => DisplayName;
    }

    class ModeItem
    {
        public EngineIgnition.WorkingMode Mode;

        public string DisplayName => (int)Mode + "-stroke";

        public ModeItem(EngineIgnition.WorkingMode mode)
        {
            Mode = mode;
        }

        public override string ToString() => DisplayName;
    }

    class PinFunctionItem
    {
        public SparkDevice.MultiPurposePinFunctionType Type;

        public string DisplayName => l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type))!;

        public PinFunctionItem(SparkDevice.MultiPurposePinFunctionType type)
        {
            Type = type;
        }

        public override string ToString() => DisplayName;
    }
}
