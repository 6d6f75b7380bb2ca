/*
 * Fills the map-switch and launch-control controls from the connected device's stored state each
 * time the screen is entered, showing only the parts the device supports. Save sends the shown
 * parts as a chain of commands. The map switch command goes first, and its completion handler
 * sends the launch control command when that part is shown. The launch control completion clears
 * IsChanged, hides the loading dialog and confirms. Both completion handlers post their work to
 * the UI thread, since it reads and changes controls.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;

namespace TalmeLia.Views.Timing;

/// <summary>
/// Screen for the handlebar map switch and the launch control. Each part is shown only when the
/// unit supports it; Save sends the map switch first, then the launch control.
/// </summary>
public partial class MapSwitchLaunchCtrlView : BaseView
{
    /// <summary>
    /// Wraps a switch type so the combo box shows its localized description; ToString gives the
    /// same text as DisplayName.
    /// </summary>
    private class SwitchTypeItem
    {
        public SparkDevice.SwitchType Type;
        public string DisplayName => l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type));

        public SwitchTypeItem(SparkDevice.SwitchType type)
        {
            Type = type;
        }

        public override string ToString()
        {
            return l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type));
        }
    }

    public MapSwitchLaunchCtrlView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.MapSwitchAndLaunchControl;
    }

    /// <summary>
    /// With no connected device, the controls keep whatever they held before.
    /// </summary>
    public override void OnEntered()
    {
        base.OnEntered();

        var device = AppState.ConnectedDevice;
        if (device == null) return;

        LayoutMapSwitch.IsVisible = device.SupportsMapSwitch();
        LayoutLaunchCtrl.IsVisible = device.SupportsLaunchControl();

        // ActivateHandlers is off while the controls are filled from the device, and IsChanged is
        // cleared afterwards, so the screen starts out unchanged.
        ActivateHandlers = false;

        ComboSwitchTypes.Items.Clear();
        foreach (SparkDevice.SwitchType switchType in device.GetSupportedSwitchTypes())
        {
            SwitchTypeItem item = new SwitchTypeItem(switchType);
            ComboSwitchTypes.Items.Add(item);
            // Selects the item that matches the switch type the device has stored.
            if (device.State.MapSwitch.SwitchType == switchType)
            {
                ComboSwitchTypes.SelectedItem = item;
            }
        }
        // If the stored type is not in the supported list, the first entry is selected instead.
        if (ComboSwitchTypes.SelectedItem == null) ComboSwitchTypes.SelectedIndex = 0;

        // Both map fields take the timing map count as their upper bound; with 4 timing maps, a
        // map number of 5 cannot be entered.
        FieldFirstMap.Maximum = FieldSecondMap.Maximum = device.GetMapsCount(MapType.MAP_TIMING);
        ToggleMapSwitch.IsChecked = device.State.MapSwitch.Enabled;
        FieldFirstMap.Value = device.State.MapSwitch.FirstMapId;
        FieldSecondMap.Value = device.State.MapSwitch.SecondMapId;

        ToggleLaunchCtrl.IsChecked = device.State.LaunchCtrl.Enabled;
        FieldLaunchRpm.Value = device.State.LaunchCtrl.RpmLimit;
        FieldLaunchTiming.Value = device.State.LaunchCtrl.Timing;
        FieldLaunchRestore.Value = device.State.LaunchCtrl.RestoreDuration;
        FieldLaunchPercent.Value = device.State.LaunchCtrl.Percent;

        ActivateHandlers = true;
        IsChanged = false;
    }

    private void ButtonSave_Tapped(object sender, TappedEventArgs e)
    {
        // All six fields are checked, including those of a part that is hidden.
        NumericUpDown[] fields = [FieldFirstMap, FieldSecondMap, FieldLaunchRpm, FieldLaunchTiming, FieldLaunchRestore, FieldLaunchPercent];
        // A cleared field has no value to send, so Save does nothing until it is filled again.
        if (fields.Any(f => f.Value == null))
            return;

        // Hidden again when the last command completes.
        AppState.MainView?.ShowLoadingDialog();
        // With the map switch hidden, Save goes straight to the launch control command.
        if (LayoutMapSwitch.IsVisible) SaveMapSwitch();
        else SaveLaunchCtrl();
    }

    private void SaveMapSwitch()
    {
        // The controls keep the maps within 1 to the unit's timing map count.
        var setCommand = new SetMapSwitchCommandProcessor(
            ToggleMapSwitch.IsChecked.Value,
            (uint)FieldFirstMap.Value.Value,
            (uint)FieldSecondMap.Value.Value,
            ((SwitchTypeItem)ComboSwitchTypes.SelectedItem).Type);
        setCommand.CommandCompleted += MapSwitchApplied;
        setCommand.Start();
    }

    private void SaveLaunchCtrl()
    {
        // The controls keep every value within its Defines.LAUNCHCTRL_* limits.
        var setCommand = new SetLaunchCtrlCommandProcessor(
            ToggleLaunchCtrl.IsChecked.Value,
            (ushort)FieldLaunchRpm.Value.Value,
            (float)FieldLaunchTiming.Value.Value,
            (uint)FieldLaunchRestore.Value.Value,
            (uint)FieldLaunchPercent.Value.Value);
        setCommand.CommandCompleted += ConfigurationApplied;
        setCommand.Start();
    }

    private void MapSwitchApplied(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // When HandleCommandProcessorResult returns true, the chain stops here and the launch
        // control command is not sent.
        if (HandleCommandProcessorResult(e)) return;

        Dispatcher.UIThread.Post(() =>
        {
            // The switch is on, but its first map is empty on the unit: IsChanged stays set.
            if (e.Error is MapErrorException)
            {
                AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapIsNotDefinedPleaseCreateIt, MainView.SnackBarType.Error);
                return;
            }
            // Without launch control the chain ends here, reusing the final handler with this
            // command's result.
            if (LayoutLaunchCtrl.IsVisible) SaveLaunchCtrl();
            else ConfigurationApplied(sender, e);
        });
    }

    private void ConfigurationApplied(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // This is the last step of every Save that gets through, whichever part was sent last.
        if (HandleCommandProcessorResult(e)) return;

        Dispatcher.UIThread.Post(() =>
        {
            IsChanged = false;
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
        });
    }
}
