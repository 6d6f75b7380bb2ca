/*
 * Asks the device for its log-recording state and, when a LogRecordStateMessage arrives, copies
 * that state into both the result and the device state before completing. Process has to run first
 * because it creates the result object the handler writes to; any other message is ignored.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class GetLogRecordStateCommandProcessor: CommandProcessor<GetLogRecordStateCommandProcessor.GetLogRecordStateCommandResultData>
    {
        public class GetLogRecordStateCommandResultData: CommandResultData
        {
            public LogRecordState State { get; internal set; }
        }

        private GetLogRecordStateCommandResultData result;

        protected override void Process()
        {
            result = new GetLogRecordStateCommandResultData();
            ClientApi.Send(new GetLogRecordStateMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            if (m is LogRecordStateMessage logState)
            {
                DeviceState state = dev.State;

                result.State = logState.State;
                // Also kept on the device state, so other code can read it without holding the
                // result.
                state.CurrentLogRecordState = result.State;

                SendResultAndComplete(result);
            }
        }
    }
}
