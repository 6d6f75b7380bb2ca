/*
 * Runs the power jet Save processor through Link against two units. The simulated demo unit must
 * keep the saved settings across a disconnect and a reconnect. NoMapUnit is a scripted
 * communicator: it answers a "z" write with startup frames and a write starting with "j;" with a
 * frame that the processor reports as a MapErrorException. The second test registers NoMapUnit in
 * the Bluetooth LE slot and afterwards switches the current communicator back to the simulated
 * one.
 */
using System.Text;
using Avalonia.Headless.XUnit;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Models;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;

namespace TalmeLia.Tests;

/// <summary>
/// The power jet screen's Save: the processor it starts, on the demo unit and on a unit that has
/// no power-jet map.
/// </summary>
public class PowerJetTests
{
    private static SetPowerJetCommandProcessor Save() =>
        new(SparkDevice.PowerJetActivationMode.THRESHOLD_INVERTED, 7000, 11000, 0, 15, 10, true);

    [AvaloniaFact]
    public async Task SavedPowerJetIsInTheStateAndComesBackAfterAReconnect()
    {
        var device = await Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());
        try
        {
            Assert.Null((await Link.Run(Save())).Error);
            Assert.True(device.State.PowerJet.Enabled);
            await Link.Disconnect();
            // A new demo device object is connected here, so the values must come back from the
            // unit and not from the earlier device's state.
            var jet = (await Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice())).State.PowerJet;
            Assert.Equal((true, SparkDevice.PowerJetActivationMode.THRESHOLD_INVERTED, 7000u, 11000u, 15u),
                (jet.Enabled, jet.ActivationMode, jet.ActivationThreshold[0], jet.ActivationThreshold[1], jet.ActivationTps[1]));
        }
        finally { await Link.Disconnect(); }
    }

    /// <summary>A unit that answers the startup with two frames and the power jet with "no map".</summary>
    private class NoMapUnit() : DeviceCommunicator(new DeviceCommunicatorParams())
    {
        protected override Task OpenLink(RemoteDevice device) => Task.CompletedTask;

        protected override Task CloseLink() => Task.CompletedTask;

        protected override Task WriteData(byte[] data)
        {
            string[] replies = Encoding.ASCII.GetString(data) switch
            {
                "z" => ["{1;1;3.2.14;9;7;12;2776;0;0}", "{1;43;1;1.00;0.00;5000.00;0.00;1;50;1;-20;120;100;20000;25;10000;100;1;800;0;3950.00;10}"],
                ['j', ';', ..] => ["{1;36;5}"],
                _ => [],
            };
            // The replies go to HandleReceivedData on a pool thread after WriteData has returned,
            // so parsing never runs inside the caller's write.
            Task.Run(() => { foreach (var r in replies) { HandleReceivedData(Encoding.ASCII.GetBytes(r)); } });
            return Task.CompletedTask;
        }
    }

    [AvaloniaFact]
    public async Task NoMapReplyFailsWithAMapErrorAndLeavesTheStateAlone()
    {
        AppState.AddCommunicator(Defines.InterfaceType.BLUETOOTH_LE, new NoMapUnit());
        try
        {
            var device = await Link.Connect(Defines.InterfaceType.BLUETOOTH_LE, new SparkDevice("no map"));
            Assert.IsType<MapErrorException>((await Link.Run(Save())).Error);
            Assert.False(device.State.PowerJet.Enabled);
        }
        finally
        {
            await Link.Disconnect();
            // AppState is shared across tests, so the current communicator is set back to the
            // simulated one that the other tests connect through.
            AppState.SetCurrentCommunicator(Defines.InterfaceType.SIMULATED);
        }
    }
}
