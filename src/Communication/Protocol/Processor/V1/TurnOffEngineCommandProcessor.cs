/*
 * Asks the device to turn off the engine with a single message and completes, without result data,
 * once the device confirms. It waits under the long command timeout, and any other message
 * received meanwhile is ignored.
 */
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using ConnectedDevice.NET.Communication.Protocol;


namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class TurnOffEngineCommandProcessor : CommandProcessor<CommandResultData>
    {

        public TurnOffEngineCommandProcessor() : base(COMMAND_TIMEOUT_LONG)
        {
        }

        protected override void Process()
        {
            ClientApi.Send(new TurnOffEngineMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {

            if (m is TurnOffEngineMessage_Done)
            {
                SendResultAndComplete(null, null);
            }

        }
    }
}
