/*
 * Sends the LED sensor test message and completes at once without waiting for any reply, so
 * OnMessageReceived has nothing to handle.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using SparkLibrary.NET;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class ActivateLedSensorTestCommandProcessor : CommandProcessor<CommandResultData>
    {
        protected override void Process()
        {
            ClientApi.Send(new ActivateLedSensorTestMessage());
            // Completing here detaches the message handlers right after the send, so any device
            // reply is never seen.
            SendResultAndComplete(null);
        }

        protected override void OnMessageReceived(SparkDevice s, ServerMessage m)
        {
        }
    }
}
