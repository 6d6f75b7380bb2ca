/*
 * Shows and edits the connected device's power valve settings (valve type, RPM activation
 * threshold, enabled flag, inverted logic) and lists its power valve maps as buttons. OnEntered
 * fills the controls from device state and then clears IsChanged, so filling them does not count
 * as an edit. User edits set IsChanged, and ApplyChanges sends every value in one
 * SetPowerValveCommandProcessor whose completion handler clears IsChanged and may navigate. A map
 * button opens quick actions to edit, activate or deactivate that map. Activation and deactivation
 * run LoadPowervalveMapCommandProcessor and rebuild the button grid on the UI thread. Opening the
 * editor with unapplied edits parks it in NavigateAfterApply until the apply completes.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Views.Dialogs.Maps;
using TalmeLia.Views.Maps.Timing;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;

using SparkModels = TalmeLia.Models;
using System.Collections.Generic;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;

namespace TalmeLia.Views.Maps.Powervalve;

public partial class PowervalveView : BaseView
{
    /// <summary>
    /// Editor to open once the pending apply succeeds; while null, a successful apply shows a snack
    /// message instead. OnExiting clears it so a later apply on this page does not navigate.
    /// </summary>
    private BaseView? NavigateAfterApply = null;

    public PowervalveView() {
        InitializeComponent();
        FieldActivationRpm.NumberFormat = App.INT_FORMAT;
    }

    public override string GetDisplayName() {
        return l18n.Resources.PowerValveMaps;
    }

    public override void OnEntered() {
        base.OnEntered();

        // Add valve types
        SparkModels.SparkDevice? device = AppState.ConnectedDevice;
        // With no device nothing below runs, so the controls keep their previous values and
        // IsChanged and ActivateHandlers are left as they were.
        if (device == null)
            return;
        SparkModels.SparkDevice.PowerValveType[] supportedValveTypes = device!.GetSupportedPowerValveTypes();
        // Cleared first so that entering the view again does not duplicate items.
        ComboValveTypes.Items.Clear();
        foreach (SparkModels.SparkDevice.PowerValveType type in supportedValveTypes) {
            ValveTypeItem valveTypeItem = new(type);
            ComboValveTypes.Items.Add(valveTypeItem);
            // If the device's current type is not in the supported list, nothing gets selected and
            // ApplyChanges will send nothing until the user picks a type.
            if (device!.State.PowerValve.Type == type) {
                ComboValveTypes.SelectedItem = valveTypeItem;
            }
        }

        // Disable handlers
        ActivateHandlers = false;

        // Update values
        FieldActivationRpm.Value = device.State.PowerValve.ActivationThreshold;
        ToggleEnable.IsChecked = device.State.PowerValve.Enabled;
        // The configuration section is editable only while the valve is enabled;
        // ToggleEnable_Checked keeps this in sync afterwards.
        LayoutConfiguration.IsEnabled = device.State.PowerValve.Enabled;
        CheckInverted.IsChecked = device.State.PowerValve.InvertedLogic;
        // Hidden when unsupported, but ApplyChanges still sends its checked state.
        CheckInverted.IsVisible = device.SupportsPowerValveInverted();

        // Update maps section
        UpdateAvailableMaps();

        // Finished
        IsChanged = false;
        // The reset of IsChanged just above also undoes the flag raised by the combo and RPM
        // handlers, which do not check ActivateHandlers.
        ActivateHandlers = true;
    }

    /// <summary>
    /// Rebuilds the grid from scratch and assumes a connected device. Map ids are 1-based: with a
    /// map count of 3 and active id 2, buttons 1, 2 and 3 are created and only button 2 gets the
    /// ActiveMap class and the MapIdActive text.
    /// </summary>
    private void UpdateAvailableMaps() {
        SparkModels.SparkDevice device = AppState.ConnectedDevice!;
        uint activeMapId = device.State.CurrentMapIds[SparkModels.Maps.MapType.MAP_POWERVALVE];
        uint mapCount = device.GetMapsCount(SparkModels.Maps.MapType.MAP_POWERVALVE);
        GridMaps.Children.Clear();
        for(uint index = 0; index < mapCount; index ++) {
            uint mapId = index + 1;
            Button buttonMap = new Button();
            // The id travels as a boxed uint in Tag; ButtonMap_Click unboxes it with a direct uint
            // cast.
            buttonMap.Tag = mapId;
            buttonMap.Name = "ButtonMap_" + mapId;
            buttonMap.Click += ButtonMap_Click;
            if (activeMapId == mapId) {
                buttonMap.Classes.Add("ActiveMap");
                buttonMap.Content = string.Format(l18n.Resources.MapIdActive, mapId.ToString()).ToUpper();
            } else {
                buttonMap.Content = string.Format(l18n.Resources.MapId, mapId.ToString()).ToUpper();
            }
            GridMaps.Children.Add(buttonMap);
        }
    }

    private async void ButtonMap_Click(object? sender, RoutedEventArgs e) {
        Button? button = sender as Button;
        uint mapId = (uint)button!.Tag!;

        Dictionary<string, object?> editorSettings = new Dictionary<string, object?>() {
            {PowervalveMapEditorView.PARAM_KEY_MAPID, mapId},
            {PowervalveMapEditorView.PARAM_KEY_MAPSOURCE, "DEVICE"}
        };
        // Unapplied edits must reach the device first. On YES the editor is parked and opened by
        // Apply_CommandCompleted after the apply succeeds; on NO nothing happens.
        if (IsChanged) {
            // Apply and navigate?
            DialogResult dialogResult = await AppState.MainView!.OpenDialog(new MessageDialog(AppState.MainView!, l18n.Resources.TheChangesMustBeAppliedBeforeProceedingConfirm,
                MessageDialog.DialogIcon.WARNING, [MessageDialog.DialogButtonType.YES, MessageDialog.DialogButtonType.NO]));
            if (dialogResult.Type == DialogResult.ResultType.YES) {
                NavigateAfterApply = new PowervalveMapEditorView(editorSettings);
                ApplyChanges();
            }
        } else {
            DialogResult dialogResult = await AppState.MainView!.OpenDialog(new MapQuickActionsDialog(AppState.MainView!, 
                SparkModels.Maps.MapType.MAP_POWERVALVE, mapId));
            // The quick actions dialog returns the chosen action in Data; a dismissed dialog or
            // one with no data does nothing.
            if (dialogResult.Type == DialogResult.ResultType.POSITIVE && dialogResult.Data != null) {
                MapQuickActionsDialog.MapQuickAction selectedAction = (MapQuickActionsDialog.MapQuickAction)dialogResult.Data!;
                if (selectedAction == MapQuickActionsDialog.MapQuickAction.EDIT_MAP) {
                    // Editor
                    Navigate(new PowervalveMapEditorView(editorSettings));
                } else if (selectedAction == MapQuickActionsDialog.MapQuickAction.ACTIVATE_MAP) {
                    // Activate map
                    DialogResult confirmActivateMapDialogResult = await AppState.MainView!.OpenDialog(new MessageDialog(AppState.MainView!, l18n.Resources.TheMapWillBeActivated,
                        MessageDialog.DialogIcon.WARNING, [MessageDialog.DialogButtonType.CANCEL, MessageDialog.DialogButtonType.OK]));
                    // Completion arrives through MapLoaded, which shows the result and refreshes
                    // the active-map marking.
                    if (confirmActivateMapDialogResult.Type == DialogResult.ResultType.POSITIVE) {
                        LoadPowervalveMapCommandProcessor commandProcessor = new LoadPowervalveMapCommandProcessor(mapId);
                        commandProcessor.CommandCompleted += MapLoaded;
                        commandProcessor.Start();
                    }
                } else if (selectedAction == MapQuickActionsDialog.MapQuickAction.DEACTIVATE_MAP) {
                    // Deactivate map
                    DialogResult confirmDeactivateMapDialogResult = await AppState.MainView!.OpenDialog(new MessageDialog(AppState.MainView!, l18n.Resources.TheMapWillBeDeactivated,
                        MessageDialog.DialogIcon.WARNING, [MessageDialog.DialogButtonType.CANCEL, MessageDialog.DialogButtonType.OK]));
                    if (confirmDeactivateMapDialogResult.Type == DialogResult.ResultType.POSITIVE) {
                        // Load map id 0 for unloading
                        LoadPowervalveMapCommandProcessor commandProcessor = new LoadPowervalveMapCommandProcessor(0);
                        commandProcessor.CommandCompleted += MapUnloaded;
                        commandProcessor.Start();
                    }
                }
            }
        }
    }

    /// <summary>
    /// When HandleCommandProcessorResult returns true, nothing more is done here. All control
    /// updates go through Dispatcher.UIThread.Post. An error other than MapErrorException shows no
    /// message, but the grid is still rebuilt.
    /// </summary>
    private void MapLoaded(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e) {
        if (HandleCommandProcessorResult(e))
            return;
        Dispatcher.UIThread.Post(() => {
            if (e.Error == null) {
                AppState.MainView!.ShowSnackMessage(l18n.Resources.TheMapHasBeenActivated, MainView.SnackBarType.Good);
            } else {
                if (e.Error is MapErrorException) {
                    AppState.MainView!.ShowSnackMessage(l18n.Resources.ThisMapIsEmpty, MainView.SnackBarType.Error);
                }
            }
            UpdateAvailableMaps();
        });
    }

    private void MapUnloaded(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e) {
        if (HandleCommandProcessorResult(e))
            return;
        Dispatcher.UIThread.Post(() => {
            // Success is reported without checking e.Error.
            AppState.MainView!.ShowSnackMessage(l18n.Resources.TheMapHasBeenDeactivated, MainView.SnackBarType.Good);
            UpdateAvailableMaps();
        });
    }

    public override Task<bool> OnExiting() {
        NavigateAfterApply = null;
        return base.OnExiting();
    }

    private void FieldActivationRpm_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e) {
        IsChanged = true;
    }

    /// <summary>
    /// Shows the RPM threshold field or the maps section to match how the chosen type is activated;
    /// if the type matches neither activation kind, both are hidden.
    /// </summary>
    private void ComboValveTypes_SelectionChanged(object? sender, SelectionChangedEventArgs e) {
        if (ComboValveTypes.SelectedItem is not ValveTypeItem valveTypeItem)
            return;
        SparkModels.SparkDevice.PowerValveActivationType activationType = AppState.ConnectedDevice!.GetPowerValveActivationType(valveTypeItem.Type);
        LayoutActivationRpm.IsVisible = activationType == SparkModels.SparkDevice.PowerValveActivationType.POWERVALVE_ACTIVATION_RPM;
        LayoutActivationMaps.IsVisible = activationType == SparkModels.SparkDevice.PowerValveActivationType.POWERVALVE_ACTIVATION_MAP;

        IsChanged = true;
    }

    private void ToggleEnable_Checked(object? sender, RoutedEventArgs e) {
        if (!ActivateHandlers) return;
        bool selected = ToggleEnable.IsChecked!.Value;
        LayoutConfiguration.IsEnabled = selected;

        IsChanged = true;
        
        // Switching off is sent to the device at once, with no Apply tap; switching on only flags
        // the change and waits for Apply.
        if (!selected) {
            ApplyChanges();
        }
    }

    private void CheckInverted_Checked(object? sender, RoutedEventArgs e) {
        if (!ActivateHandlers) return;
        IsChanged = true;
    }

    private void Apply_CommandCompleted(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e) {
        if (HandleCommandProcessorResult(e))
            return;
        Dispatcher.UIThread.Post(() => {
            AppState.MainView?.HideLoadingDialog();

            // On a map error IsChanged stays true and no navigation happens, so NavigateAfterApply
            // keeps its editor for the next successful apply.
            if (e.Error is MapErrorException) {
                AppState.MainView!.ShowSnackMessage(l18n.Resources.TheMapIsNotDefinedPleaseCreateIt, MainView.SnackBarType.Error);
                return;
            }

            // Cleared only after the device confirmed, so ButtonMap_Click will no longer ask to
            // apply first.
            IsChanged = false;

            if (NavigateAfterApply != null) {
                Navigate(NavigateAfterApply!);
            } else {
                AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied, MainView.SnackBarType.Good);
            }
        });
    }

    private void ButtonApply_Tapped(object? sender, Avalonia.Input.TappedEventArgs e) {
        ApplyChanges();
    }

    /// <summary>
    /// Sends type, threshold, enabled and inverted together. With no valve type selected it returns
    /// before the loading dialog is shown, so nothing needs hiding.
    /// </summary>
    private void ApplyChanges() {
        if (ComboValveTypes.SelectedItem is not ValveTypeItem valveTypeItem)
            return;

        // decimal.ToUInt32 drops the fraction, so 1500.7 becomes 1500, and it throws
        // OverflowException for negative values or values above uint range.
        uint threshold = decimal.ToUInt32(FieldActivationRpm.Value!.Value);
        
        // Apply_CommandCompleted hides this dialog, but only on its path where
        // HandleCommandProcessorResult returns false.
        AppState.MainView?.ShowLoadingDialog();
        SetPowerValveCommandProcessor commandProcessor = new SetPowerValveCommandProcessor(valveTypeItem.Type, threshold,
            ToggleEnable.IsChecked!.Value, CheckInverted.IsChecked!.Value);
        commandProcessor.CommandCompleted += Apply_CommandCompleted;
        commandProcessor.Start();
    }

    /// <summary>
    /// Wraps a valve type as a combo item. DisplayName uses the type's enum description as a
    /// resource key to get the localized text, while ToString returns the raw description.
    /// </summary>
    private class ValveTypeItem {
        public SparkModels.SparkDevice.PowerValveType Type;
        public string DisplayName { get {
            return l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type))!;
        }}


        public ValveTypeItem(SparkModels.SparkDevice.PowerValveType type) {
            Type = type;
        }

        public override string ToString() {
            return Utils.GetEnumDescription(Type);
        }
    }
}
