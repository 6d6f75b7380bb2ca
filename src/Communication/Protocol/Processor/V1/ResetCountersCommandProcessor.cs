/*
 * Asks the device to reset its counters, sending the resetRuntime flag chosen at construction with
 * the request. It completes with no data once CountersResetMessage_Done arrives; other messages
 * are ignored.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class ResetCountersCommandProcessor: CommandProcessor<CommandResultData>
    {
        
        /// <summary>
        /// Fixed for each instance and sent as part of the reset request.
        /// </summary>
        private bool resetRuntime;

        public ResetCountersCommandProcessor(bool resetRuntime) : base()
        {
            this.resetRuntime = resetRuntime;
        }

        protected override void Process()
        {
            ClientApi.Send(new ResetCountersMessage(resetRuntime));
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            if (m is CountersResetMessage_Done)
            {
                SendResultAndComplete();
            }
        }

    }
}
