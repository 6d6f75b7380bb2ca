/*
 * Starts or stops log recording on the device and returns the recording state the device reports
 * back. Process picks the start or stop message from the constructor flag. The first
 * LogRecordStateMessage both updates the device state and completes the command with that state.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V3;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetLogRecordStateCommandProcessor : CommandProcessor<SetLogRecordStateCommandProcessor.SetLogRecordStateCommandResultData>
{
    public class SetLogRecordStateCommandResultData : CommandResultData
    {
        public LogRecordState State { get; internal set; }
    }

    private SetLogRecordStateCommandResultData result;
    private bool run;

    public SetLogRecordStateCommandProcessor(bool run)
    {
        result = new SetLogRecordStateCommandResultData();
        this.run = run;
    }

    protected override void Process()
    {
        if (run)
        {
            ClientApi.Send(new StartLogRecordMessage());
        }
        else
        {
            ClientApi.Send(new StopLogRecordMessage());
        }
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        if (m is LogRecordStateMessage message)
        {
            // The stored state comes from the device's reply, not from the run flag, so the result
            // shows what the device reported, even if that differs from what was asked.
            result.State = message.State;
            s.CurrentLogRecordState = result.State;
            SendResultAndComplete(result);
        }
    }
}
