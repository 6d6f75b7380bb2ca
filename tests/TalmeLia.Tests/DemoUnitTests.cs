/*
 * Runs the program's command processors against the demo unit over the simulated link and checks
 * both their replies and what they leave in AppState.ConnectedDevice.State. Each test connects
 * through ConnectDemo, awaits Link.Run for a processor, reads its Error or Result, and disconnects
 * in finally. Several tests set a value, reconnect and check what the unit reports at startup.
 * AppState's message events are static, so handlers added in a test are removed in its finally
 * block; otherwise their counts would run on into later tests.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using LiveChartsCore.Defaults;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using TalmeLia.Views;

namespace TalmeLia.Tests;

/// <summary>
/// The jobs on the demo unit: the program's own processors over the simulated link to the unit
/// stand-in.
/// </summary>
public class DemoUnitTests
{
    private static Task<SparkDevice> ConnectDemo() => Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());

    [AvaloniaFact]
    public async Task StartupFillsTheDeviceAndItsState()
    {
        var device = await ConnectDemo();
        try
        {
            Assert.Same(device, AppState.ConnectedDevice);
            // Firmware 3.2.14 on hardware revision 9 is the pair the manifest test looks up, with
            // 3.2.14 packed as build 3002014 (3·1000000 + 2·1000 + 14).
            Assert.Equal(("3.2.14", "9", "0"), (device.FirmwareVersion, device.HardwareRevision, device.Serial));
            Assert.Equal(SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU, device.ModelType);
            Assert.Equal(20m, device.State.StaticTimingAngle);
            Assert.Equal(1u, device.State.GetCurrentMap(MapType.MAP_TIMING).Id);
            Assert.Equal(15000u, ((TimingMap)device.State.GetCurrentMap(MapType.MAP_TIMING)).RpmLimit);
            Assert.True(device.State.HasValidConfiguration());
        }
        finally { await Link.Disconnect(); }
    }

    [AvaloniaFact]
    public async Task DatamonitorStreamsEngineDataToTheDashboardChart()
    {
        await ConnectDemo();
        try
        {
            ClientApi.SetDatamonitor(DatamonitorState.ON);
            var rpm = App.ENGINE_VIEWMODEL.Series[0].Values.Cast<ObservablePoint>();
            // Waits until the chart's first series holds at least three points above zero, showing
            // that streamed data reached the engine view model.
            await Link.Until(() => rpm.Count(p => p.Y > 0) >= 3);
            Assert.Equal(EngineState.ON, AppState.ConnectedDevice.State.CurrentEngineState);
        }
        finally
        {
            // Turned off again even when an assertion failed, ahead of the disconnect.
            ClientApi.SetDatamonitor(DatamonitorState.OFF);
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task TurningTheEngineOffCompletesAndTheEngineStops()
    {
        await ConnectDemo();
        try
        {
            ClientApi.SetDatamonitor(DatamonitorState.ON);
            // The engine is first seen ON from the stream, so the OFF awaited after the command is
            // a change the command caused.
            await Link.Until(() => AppState.ConnectedDevice.State.CurrentEngineState == EngineState.ON);
            Assert.Null((await Link.Run(new TurnOffEngineCommandProcessor())).Error);
            await Link.Until(() => AppState.ConnectedDevice.State.CurrentEngineState == EngineState.OFF);
        }
        finally
        {
            ClientApi.SetDatamonitor(DatamonitorState.OFF);
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task CountersAreReadAndReset()
    {
        await ConnectDemo();
        try
        {
            // Signal errors are counted from the datamonitor stream, not read from the unit.
            AppState.ConnectedDevice.State.CurrentCounters = new CountersStatistics { SignalErrors = 3 };
            var before = (await Link.Run(new GetCountersCommandProcessor())).Result.Counters;
            Assert.True(before.StartupTimes > 0 && before.RunTime > TimeSpan.Zero);
            Assert.Equal((3, 0), (before.SignalErrors, before.TemperatureAlarms));
            Assert.Null((await Link.Run(new ResetCountersCommandProcessor(false))).Error);
            var after = (await Link.Run(new GetCountersCommandProcessor())).Result.Counters;
            // The running engine sets a new maximum right after the reset.
            Assert.Equal(0, after.StartupTimes);
            Assert.True(after.RunTime >= before.RunTime);
        }
        finally { await Link.Disconnect(); }
    }

    private class CountersTimingOutLate : GetCountersCommandProcessor
    {
        /// <summary>
        /// Calls the processor's timeout handler directly, with null sender and arguments, so the
        /// timer "fires" exactly after the reply without waiting on a real timer.
        /// </summary>
        public void TimerFires() => OnTimeout(null, null);
    }

    [AvaloniaFact]
    public async Task ATimeoutAfterTheReplyNeitherRetriesNorCompletesAgain()
    {
        await ConnectDemo();
        var sent = 0;
        EventHandler<AppState.DeviceMessageSentEventArgs> onSent = (_, _) => sent++;
        try
        {
            var processor = new CountersTimingOutLate();
            Assert.Null((await Link.Run(processor)).Error);
            var completions = 0;
            // Both counters are attached only after the command completed, so they count only what
            // the late timeout does.
            processor.CommandCompleted += (_, _) => completions++;
            AppState.DeviceMessageSent += onSent;
            // The timer elapsing just as the reply completed the command.
            processor.TimerFires();
            Assert.Equal((0, 0), (sent, completions));
        }
        finally
        {
            AppState.DeviceMessageSent -= onSent;
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task ATooLongLogNameOnAnApi1UnitLeavesTheUnitFreeForTheNextCommand()
    {
        var device = await ConnectDemo();
        var namesTaken = 0;
        // Attached before the command, so any log-name acknowledgement arriving during this test
        // is counted.
        EventHandler<AppState.DeviceMessageReceivedEventArgs> onReceived = (_, e) => { if (e.Message is SetLastLogRecordName_Done) namesTaken++; };
        AppState.DeviceMessageReceived += onReceived;
        try
        {
            // Firmware 2 speaks API 1: the unit asks for the name after the start.
            device.FirmwareVersion = "2.9.0";
            // The name is 22 characters, which the processor rejects with
            // ArgumentOutOfRangeLimitException. The GetCounters run right after must still
            // succeed.
            var named = await Link.Run(new SetLastLogRecordNameCommandProcessor("A name of twenty chars"));
            Assert.IsType<ArgumentOutOfRangeLimitException>(named.Error);
            Assert.Null((await Link.Run(new GetCountersCommandProcessor())).Error);
            // The unit took no later command as the log's name.
            Assert.Equal(0, namesTaken);
        }
        finally
        {
            AppState.DeviceMessageReceived -= onReceived;
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task TheCountersScreenIsDisabledOfflineAndSendsOneRequestPerInterval()
    {
        // The view is created and entered while nothing is connected, so the OnlineOnly panel must
        // start disabled.
        var view = new CountersView();
        var window = new Window { Content = view };
        window.Show();
        var content = view.GetLogicalDescendants().OfType<StackPanel>().First(p => p.Classes.Contains("OnlineOnly"));
        view.OnEntered();
        Assert.False(content.IsEnabled);

        await ConnectDemo();
        int sent = 0;
        // Counts only sent messages whose data is exactly the single byte 'f', the request the
        // entry and the update button send, as the expected 2 below shows. Interlocked keeps the
        // count right whichever thread raises the event.
        EventHandler<AppState.DeviceMessageSentEventArgs> count = (_, e) => { if (e.Message.Data is [(byte)'f']) System.Threading.Interlocked.Increment(ref sent); };
        AppState.DeviceMessageSent += count;
        try
        {
            view.OnEntered();
            Assert.True(content.IsEnabled);
            var update = view.FindControl<Button>("ButtonCountersUpdate");
            // Within 500 ms of the entry's request an update is dropped; after that it is sent.
            await Task.Delay(100);
            update.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await Task.Delay(1000);
            update.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await Task.Delay(200);
            Assert.Equal(2, sent);
        }
        finally
        {
            AppState.DeviceMessageSent -= count;
            window.Close();
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task MapSwitchIsSetAndTheUnitReportsItAtTheNextStartup()
    {
        var device = await ConnectDemo();
        try
        {
            Assert.Null((await Link.Run(new SetMapSwitchCommandProcessor(true, 1, 2, SparkDevice.SwitchType.TWOSTATE))).Error);
            // The state reflects the set at once, before any reconnect.
            Assert.True(device.State.MapSwitch.Enabled);
            await Link.Disconnect();
            // A new connection reads the switch back from the unit, so these values show the unit
            // kept them: enabled, maps 1 and 2, two-state.
            var s = (await ConnectDemo()).State.MapSwitch;
            Assert.Equal((true, 1u, 2u, SparkDevice.SwitchType.TWOSTATE), (s.Enabled, s.FirstMapId, s.SecondMapId, s.SwitchType));
            // The call without a switch type disables the switch again, and the state follows at
            // once.
            Assert.Null((await Link.Run(new SetMapSwitchCommandProcessor(false, 1, 2))).Error);
            Assert.False(AppState.ConnectedDevice.State.MapSwitch.Enabled);
        }
        finally { await Link.Disconnect(); }
    }

    [AvaloniaFact]
    public async Task LaunchControlIsSetAndTheUnitReportsItAtTheNextStartup()
    {
        var device = await ConnectDemo();
        try
        {
            Assert.Null((await Link.Run(new SetLaunchCtrlCommandProcessor(true, 7000, 2.0f, 300, 60))).Error);
            Assert.True(device.State.LaunchCtrl.Enabled);
            await Link.Disconnect();
            var l = (await ConnectDemo()).State.LaunchCtrl;
            // The float 2.0f passed as timing comes back as the decimal 2.0m in the state.
            Assert.Equal((true, (ushort)7000, 2.0m, 300u, 60u), (l.Enabled, l.RpmLimit, l.Timing, l.RestoreDuration, l.Percent));
        }
        finally
        {
            // Disables launch control again so later connections do not start with it enabled.
            await Link.Run(new SetLaunchCtrlCommandProcessor(false, 8000, 1.5f, 500, 50));
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task DisconnectLeavesNoDeviceAndTheDemoIsNotRemembered()
    {
        await ConnectDemo();
        await Link.Disconnect();
        Assert.Null(AppState.ConnectedDevice);
        // A null GetLastKnownDevice shows that connecting to the demo stored nothing in the local
        // database.
        Assert.Null(App.LOCAL_DB.GetLastKnownDevice());
    }
}
