/*
 * Shows and edits the connected device's auxiliary outputs. OnEntered copies the device's shift
 * light, knock and tach-out state into the controls. When the user checks one of those three
 * toggles, its handler unchecks the other two. Apply sends all four values in one command.
 * ActivateHandlers is cleared around programmatic changes so the handlers skip them, and IsChanged
 * marks unsaved edits until a successful apply.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;

namespace TalmeLia.Views.Actuators;

public partial class AuxOutputView : BaseView
{
  public AuxOutputView()
  {
    InitializeComponent();
  }
  public override string GetDisplayName()
  {
    return l18n.Resources.AuxiliaryOutput;
  }
  public override void OnEntered()
  {
    base.OnEntered();

    SparkDevice? device = AppState.ConnectedDevice;

    if (device == null)
      return;

    // Cleared so that loading the device state into the toggles does not run the Checked handlers
    // and mark the view as changed.
    ActivateHandlers = false;

    ToggleEnableShiftLight.IsChecked = device.State.Outputs.ShiftLightEnabled;
    FieldShiftLightRpm.Value = device.State.Outputs.ShiftLightThreshold;
    ToggleEnableKnock.IsChecked = device.State.Outputs.KnockEnabled;
    ToggleEnableTachOut.IsChecked = device.State.Outputs.TachOutEnabled;

    ActivateHandlers = true;
  }
  private void ToggleEnableShiftLight_Checked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
  {
    if (ActivateHandlers == false)
      return;

    ActivateHandlers = false;

    // Checking the shift light clears knock and tach out, so a user change leaves only one of the
    // three outputs selected.
    ToggleEnableKnock.IsChecked = false;
    ToggleEnableTachOut.IsChecked = false;

    ActivateHandlers = true;

    IsChanged = true;
  }
  private void ToggleEnableKnock_Checked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
  {
    if (ActivateHandlers == false)
      return;

    ActivateHandlers = false;

    ToggleEnableShiftLight.IsChecked = false;
    ToggleEnableTachOut.IsChecked = false;

    ActivateHandlers = true;

    IsChanged = true;
  }
  private void ToggleEnableTachOut_Checked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
  {
    if (ActivateHandlers == false)
      return;

    ActivateHandlers = false;

    ToggleEnableShiftLight.IsChecked = false;
    ToggleEnableKnock.IsChecked = false;

    ActivateHandlers = true;

    IsChanged = true;
  }
  private void ButtonApply_Tapped(object sender, TappedEventArgs e)
  {
    // The null-forgiving casts expect every toggle and the RPM field to hold a value.
    SetOutputsCommandProcessor commandProcessor = new((bool)ToggleEnableShiftLight.IsChecked!, (uint)FieldShiftLightRpm.Value!, (bool)ToggleEnableKnock.IsChecked!, (bool)ToggleEnableTachOut.IsChecked!);

    commandProcessor.CommandCompleted += ConfigurationApplied;

    AppState.MainView?.ShowLoadingDialog(null);
    commandProcessor.Start();
  }
  private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
  {
    // When the helper returns true, the success steps below are skipped.
    if (this.HandleCommandProcessorResult(e))
      return;

    // Posted to the UI dispatcher because IsChanged and the main view's dialog and snack message
    // are UI state.
    Dispatcher.UIThread.Post(() =>
    {
      IsChanged = false;
      AppState.MainView?.HideLoadingDialog();
      AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
    });
  }
}
