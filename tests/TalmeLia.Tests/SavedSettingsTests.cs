/*
 * Tests saved settings and the PIN flow on the simulated demo unit, and one save on a USB unit
 * whose firmware is 3.1.0. Some tests run command processors directly; others drive views inside a
 * headless main window. The demo unit keeps its settings and its PIN across links, so the tests
 * that change them put back the earlier values in finally blocks before disconnecting. Between UI
 * actions the tests pump the dispatcher with RunJobs or Link.Until, so that posted view work runs
 * before the next check.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlUnit;
using ControlUnit.Usb;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Views;
using TalmeLia.Views.Dialogs.LockPin;
using TalmeLia.Views.Sensors;

namespace TalmeLia.Tests;

/// <summary>
/// Settings saved on the demo unit read back as saved, and the PIN comes off only with the
/// current PIN: the program's processors, and its views in the main window.
/// </summary>
public class SavedSettingsTests
{
    private static Task<SparkDevice> ConnectDemo() => Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());

    /// <summary>
    /// Raises Click directly, so the handler runs without any pointer input or hit testing.
    /// </summary>
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task WaterPumpKeepsThePwmModeItSaved()
    {
        var device = await ConnectDemo();
        try
        {
            var pwm = SparkDevice.WaterPumpActivationMode.WATERPUMP_ACTIVATION_PWM;
            Assert.Null((await Link.Run(new SetFuelWaterPumpCommandProcessor(SparkDevice.PumpType.PUMP_TYPE_WATER, true, pwm, 40, 80, 60, 100))).Error);
            // The state is read right after completion, so the mode must already be set by the
            // time CommandCompleted fires.
            Assert.Equal(pwm, device.State.WaterPump.ActivationMode);
        }
        finally { await Link.Disconnect(); }
    }

    [AvaloniaFact]
    public async Task KnockWindowAndLambdaComeBackAfterAReconnect()
    {
        var device = await ConnectDemo();
        // Resends the sensor settings taken from the current state and changes only the knock
        // window and the lambda flag. It reads device at call time, so after the reconnect it
        // copies the new device's state.
        Task<CommandProcessor<CommandResultData>.CommandCompletedEventArgs> Save(uint window, bool lambda)
        {
            var state = device.State;
            return Link.Run(new SetSensorsCommandProcessor(state.AirPressureSensor.Enabled, state.AirPressureSensor.BarmVoltConversion, state.AirPressureSensor.ScaleMin, state.AirPressureSensor.ScaleMax, state.AirPressureSensor.Offset,
                state.KnockSensor.Enabled, state.KnockSensor.Sensitivity, window, state.EngineTemperatureSensor.Enabled, state.EngineTemperatureSensor.TMin, state.EngineTemperatureSensor.TMax,
                state.EngineTemperatureSensor.RMin, state.EngineTemperatureSensor.RMax, state.EngineTemperatureSensor.Beta, state.EngineTemperatureSensor.T0, state.EngineTemperatureSensor.R0,
                state.EngineTemperatureSensor.WarningThreshold, state.ThermocoupleSensor.Enabled, state.ThermocoupleSensor.WarningThreshold, lambda));
        }
        try
        {
            Assert.Null((await Save(45, true)).Error);
            await Link.Disconnect();
            device = await ConnectDemo();
            var view = new KnockSensorConfigurationView();
            // OnEntered alone is enough for the field to show the saved window; the view is never
            // placed in a window.
            view.OnEntered();
            Assert.Equal(45, view.FindControl<NumericUpDown>("FieldWindow").Value);
            Assert.True(device.State.LambdaSensor.Enabled);
        }
        finally
        {
            // The demo unit keeps its settings across links: give back its 10 ms and lambda off.
            await Save(10, false);
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task EngineTemperatureInputComesBackAsSaved()
    {
        var window = Link.ShowMainWindow();
        var device = await ConnectDemo();
        try
        {
            var view = new EngineTemperatureSensorConfigurationView();
            AppState.MainView.Navigate(view);
            // Waits until Navigate has made the view current and it has loaded, so that its
            // controls exist before they are set.
            await Link.Until(() => AppState.MainView.GetCurrentView() == view && view.IsLoaded);
            // The demo unit offers TR, then Beta.
            async Task Save(int input, decimal beta, Func<bool> saved)
            {
                view.FindControl<ComboBox>("ComboInputs").SelectedIndex = input;
                view.FindControl<NumericUpDown>("FieldBeta").Value = beta;
                // ButtonSave is driven through the Tapped event here, raised with no pointer
                // behind it.
                view.FindControl<Button>("ButtonSave").RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null));
                await Link.Until(saved);
                // Waits for the window's single LoadingOverlay to hide, so a second save cannot
                // start while the first is still finishing; Single throws if there is more than
                // one overlay.
                await Link.Until(() => !window.GetVisualDescendants().OfType<Views.Controls.LoadingOverlay>().Single().IsVisible);
            }
            // A new view that is only entered, never navigated to, reads its fields back from the
            // device state.
            EngineTemperatureSensorConfigurationView Reopen()
            {
                var again = new EngineTemperatureSensorConfigurationView();
                again.OnEntered();
                return again;
            }

            // Index 0 is TR, so the save counts as done once the state's input type turns to TR;
            // the beta value is sent but not checked on this pass.
            await Save(0, 3000, () => device.State.EngineTemperatureSensor.InputType == SparkDevice.NtcInputType.NTC_INPUT_TR);
            Assert.Equal(0, Reopen().FindControl<ComboBox>("ComboInputs").SelectedIndex);

            // Index 1 is Beta. A state Beta of 4000 marks the save as done, and the reopened view
            // must select Beta and show 4000.
            await Save(1, 4000, () => device.State.EngineTemperatureSensor.Beta == 4000);
            var back = Reopen();
            Assert.Equal(1, back.FindControl<ComboBox>("ComboInputs").SelectedIndex);
            Assert.Equal(4000, back.FindControl<NumericUpDown>("FieldBeta").Value);
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task EngineTemperatureOfAUnitWithoutBetaInputIsSavedAsTr()
    {
        // Firmware before 3.2.0 offers TR only, while the unit holds a Beta value: no input is selected.
        string port = Path.Combine(Directory.CreateTempSubdirectory("talmelia-tty").FullName, "ttyACM0");
        using var usb = new UsbUnit(port, false, new ControlUnitStandIn("3.1.0"));
        // Run is started on the thread pool and its task is discarded; the test goes on only once
        // the port file exists.
        _ = Task.Run(usb.Run);
        await Link.Until(() => File.Exists(port));
        var window = Link.ShowMainWindow();
        try
        {
            var device = await Link.Connect(Defines.InterfaceType.USB, new SparkDevice(port));
            var view = new EngineTemperatureSensorConfigurationView();
            AppState.MainView.Navigate(view);
            await Link.Until(() => AppState.MainView.GetCurrentView() == view && view.IsLoaded);
            // With only TR on offer while the unit holds a Beta value, the combo starts with
            // nothing selected, and Save is pressed without choosing an input.
            Assert.Null(view.FindControl<ComboBox>("ComboInputs").SelectedItem);
            view.FindControl<Button>("ButtonSave").RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null));
            // The unit takes the value before the save completes: wait for the message that ends it.
            await Link.Until(() => device.State.EngineTemperatureSensor.InputType == SparkDevice.NtcInputType.NTC_INPUT_TR
                && window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == l18n.Resources.TheConfigurationHasBeenApplied && t.IsEffectivelyVisible));
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task ASetPinThatFailsKeepsTheDialogOpen()
    {
        var window = Link.ShowMainWindow();
        try
        {
            await ConnectDemo();
            var dialog = new SetPinDialog(AppState.MainView);
            var closed = AppState.MainView.OpenDialog(dialog);
            Dispatcher.UIThread.RunJobs();
            // The link drops before the PIN is sent.
            await Link.Disconnect();
            dialog.FindControl<TextBox>("FieldPinCreate").Text = "1234";
            Click(dialog.GetLogicalDescendants().OfType<Button>().Single(b => "Set".Equals(b.Content)));
            // This uses a fixed delay instead of Until because the check is that nothing happens:
            // the dialog must stay open.
            await Task.Delay(300);
            Dispatcher.UIThread.RunJobs();
            Assert.False(closed.IsCompleted);
            Assert.Same(dialog, AppState.MainView.GetCurrentDialog());
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task RemovePinRefusesAWrongPinAndTakesTheCurrentOne()
    {
        var window = Link.ShowMainWindow();
        var device = await ConnectDemo();
        int wrongs = 0;
        // Interlocked keeps the count exact even if the event is raised on a thread other than the
        // test's.
        EventHandler<AppState.DeviceMessageReceivedEventArgs> onMessage = (_, e) => { if (e.Message is PinLockMessage_PinWrong) System.Threading.Interlocked.Increment(ref wrongs); };
        AppState.DeviceMessageReceived += onMessage;
        try
        {
            // The PIN is set through the processor, and RunJobs then lets the device view update
            // before its button is looked up.
            Assert.Null((await Link.Run(new SetPinCommandProcessor("1234"))).Error);
            Dispatcher.UIThread.RunJobs();
            var deviceView = Assert.IsType<ConnectedDeviceView>(AppState.MainView.GetCurrentView());
            var buttonPin = deviceView.FindControl<Button>("ButtonSetPin");

            Click(buttonPin);
            Dispatcher.UIThread.RunJobs();
            var dialog = window.GetVisualDescendants().OfType<SetPinDialog>().Single();
            var unlock = dialog.GetVisualDescendants().OfType<Button>().Single(b => "Unlock".Equals(b.Content));

            dialog.FindControl<TextBox>("TextPinUnset").Text = "5678";
            Click(unlock);
            // The wait is on the PinWrong count rather than on UI state, because a refused PIN
            // leaves the UI as it was.
            await Link.Until(() => wrongs == 1);
            Assert.True(device.HasPinSet);
            Assert.Same(dialog, AppState.MainView.GetCurrentDialog());

            dialog.FindControl<TextBox>("TextPinUnset").Text = "1234";
            Click(unlock);
            // The flag, the dialog, the button label and the notice are checked in one condition,
            // so the wait ends only when every one of them has changed.
            await Link.Until(() => !device.HasPinSet && AppState.MainView.GetCurrentDialog() == null && l18n.Resources.SetPin.Equals(buttonPin.Content)
                && window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == l18n.Resources.PinHasBeenRemoved && t.IsEffectivelyVisible));
            // The refused attempt ended there: its PIN is not sent again.
            Assert.Equal(1, wrongs);
        }
        finally
        {
            AppState.DeviceMessageReceived -= onMessage;
            // The demo unit keeps its PIN across links: leave none for the other tests.
            if (device.HasPinSet)
            {
                // Removes the PIN without the dialog: the callback given to the processor sends
                // the known PIN 1234 through ClientApi.
                await Link.Run(new RemovePinCommandProcessor((_, _) => ClientApi.Send(new UnlockPinMessage_Pin("1234"))));
            }
            await Link.Disconnect();
            window.Close();
        }
    }
}
