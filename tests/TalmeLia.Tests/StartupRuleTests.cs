/*
 * Checks startup rules against a scripted Bluetooth LE communicator that opens and closes nothing.
 * It answers only the ASCII command "z", by replaying fixed frames. ConnectScripted registers that
 * communicator and connects, and Restore disconnects and makes SIMULATED the current communicator
 * again. With a firmware that takes it, the last frame sets the water pump. Any other command gets
 * no reply and ends in a timeout.
 */
using System.Text;
using Avalonia.Headless.XUnit;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Models;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;

namespace TalmeLia.Tests;

/// <summary>
/// Rules the startup and every command rest on, against a unit that answers the startup command
/// with a fixed list of frames and nothing else.
/// </summary>
public class StartupRuleTests
{
    /// <summary>
    /// Only writes are scripted, and no other command ever gets data back.
    /// </summary>
    private class ScriptedCommunicator(params string[] startupFrames) : DeviceCommunicator(new DeviceCommunicatorParams())
    {
        protected override Task OpenLink(RemoteDevice device) => Task.CompletedTask;

        protected override Task CloseLink() => Task.CompletedTask;

        protected override Task WriteData(byte[] data)
        {
            // Only data that decodes exactly to "z" triggers the frames.
            // GetCurrentConfigurationCommandProcessor's command gets no answer, which the timeout
            // test relies on.
            if (Encoding.ASCII.GetString(data) == "z")
            {
                // The frames are fed in order on a separate task, so they arrive after WriteData
                // has returned.
                Task.Run(() => { foreach (var f in startupFrames) { HandleReceivedData(Encoding.ASCII.GetBytes(f)); } });
            }
            return Task.CompletedTask;
        }
    }

    private static async Task<SparkDevice> ConnectScripted(params string[] frames)
    {
        // Registers the scripted communicator under BLUETOOTH_LE, so Restore must switch back to
        // SIMULATED for later tests.
        AppState.AddCommunicator(Defines.InterfaceType.BLUETOOTH_LE, new ScriptedCommunicator(frames));
        return await Link.Connect(Defines.InterfaceType.BLUETOOTH_LE, new SparkDevice("scripted"));
    }

    private static async Task Restore()
    {
        await Link.Disconnect();
        AppState.SetCurrentCommunicator(Defines.InterfaceType.SIMULATED);
    }

    [AvaloniaTheory]
    [InlineData("3.2.14", false)]
    [InlineData("3.2.16", true)]
    public async Task StartupEndsOnTheLastFrameOfTheModelAndFirmware(string firmware, bool pumpsFrameSeen)
    {
        try
        {
            // The same three frames are sent for both firmwares. Only with 3.2.16 does the final
            // frame enable the water pump; with 3.2.14 it stays disabled.
            var device = await ConnectScripted(
                $"{{1;1;{firmware};9;7;12;2776;0;0}}",
                "{1;43;1;1.00;0.00;5000.00;0.00;1;50;1;-20;120;100;20000;25;10000;100;1;800;0;3950.00;10}",
                "{1;46;0;1;1;30;70;50;100}");
            // Leaves time for frames still being delivered on the background task to be handled
            // after Connect has returned.
            await Task.Delay(300);
            Assert.Equal(firmware, device.FirmwareVersion);
            Assert.Equal(pumpsFrameSeen, device.State.WaterPump.Enabled);
        }
        finally { await Restore(); }
    }

    [AvaloniaFact]
    public async Task CommandWithNoAnswerEndsWithATimeout()
    {
        try
        {
            // Only two frames are scripted, and the command that follows is not "z", so it is
            // never answered.
            await ConnectScripted("{1;1;3.2.14;9;7;12;2776;0;0}", "{1;43;1;1.00;0.00;5000.00;0.00;1;50;1;-20;120;100;20000;25;10000;100;1;800;0;3950.00;10}");
            var result = await Link.Run(new GetCurrentConfigurationCommandProcessor());
            Assert.IsType<TimeoutException>(result.Error);
        }
        finally { await Restore(); }
    }
}
