/*
 * Sends all launch control settings in one message and, after the device's done reply, copies them
 * into the device state. Other server messages are ignored and leave the command waiting.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetLaunchCtrlCommandProcessor : CommandProcessor<CommandResultData>
{
    public bool Enabled { get; }
    public ushort RpmLimit { get; }
    public float Timing { get; }
    public uint RestoreDuration { get; }
    public uint Percent { get; }

    public SetLaunchCtrlCommandProcessor(bool enabled, ushort rpmLimit, float timing, uint restoreDuration, uint percent)
    {
        Enabled = enabled;
        RpmLimit = rpmLimit;
        Timing = timing;
        RestoreDuration = restoreDuration;
        Percent = percent;
    }

    protected override void Process()
    {
        ClientApi.Send(new SetLaunchCtrlMessage(Enabled, RpmLimit, Timing, RestoreDuration, Percent));
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        // The done message carries no values, so the state is filled from the values this command
        // sent.
        if (m is SetLauchCtrl_Done)
        {
            s.LaunchCtrl.Enabled = Enabled;
            s.LaunchCtrl.RpmLimit = RpmLimit;
            // The state holds timing as decimal while the message carries the float, so the value
            // is converted only when stored.
            s.LaunchCtrl.Timing = (decimal)Timing;
            s.LaunchCtrl.RestoreDuration = RestoreDuration;
            s.LaunchCtrl.Percent = Percent;
            SendResultAndComplete();
        }
    }
}
