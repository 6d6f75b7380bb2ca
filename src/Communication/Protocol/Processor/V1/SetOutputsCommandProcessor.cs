/*
 * Sends the shift light, knock and tach output settings in one message. When the device confirms
 * with its done reply, the same four values are written into the device state before the command
 * completes.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetOutputsCommandProcessor : CommandProcessor<CommandResultData>
{
    public bool ShiftLightEnabled { get; }
    public uint ShiftLightThreshold { get; }
    public bool KnockEnabled { get; }
    public bool TachOutEnabled { get; }

    public SetOutputsCommandProcessor(bool shiftLightEnabled, uint shiftLightThreshold, bool knockEnabled, bool tachOutEnabled)
    {
        ShiftLightEnabled = shiftLightEnabled;
        ShiftLightThreshold = shiftLightThreshold;
        KnockEnabled = knockEnabled;
        TachOutEnabled = tachOutEnabled;
    }

    protected override void Process()
    {
        ClientApi.Send(new SetOutputsMessage(ShiftLightEnabled, ShiftLightThreshold, KnockEnabled, TachOutEnabled));
    }

    protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
    {
        DeviceState s = dev.State;

        // Only the done reply changes state; other server messages are ignored and the command
        // keeps waiting, so unconfirmed settings are not written to the stored outputs.
        if (m is SetOutputs_Done)
        {
            s.Outputs.ShiftLightEnabled = ShiftLightEnabled;
            s.Outputs.ShiftLightThreshold = ShiftLightThreshold;
            s.Outputs.KnockEnabled = KnockEnabled;
            s.Outputs.TachOutEnabled = TachOutEnabled;
            SendResultAndComplete();
        }
    }
}
