/*
 * Runs the LED RPM test. Process sends the start message, and the device answers with a threshold
 * request that carries its maximum. The threshold passed to the constructor is checked against 0
 * through that maximum and then sent. The done message completes the command with no result data.
 * Any other message is ignored, and the default short timeout with one retry applies.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using SparkLibrary.NET;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class ActivateLedRpmTestCommandProcessor : CommandProcessor<CommandResultData>
    {
        private int rpmThreshold;

        public ActivateLedRpmTestCommandProcessor(int rpmThreshold)
        {
            this.rpmThreshold = rpmThreshold;
        }

        protected override void Process()
        {
            ClientApi.Send(new ActivateLedRpmTestMessage_Start());
        }

        protected override void OnMessageReceived(SparkDevice s, ServerMessage m)
        {
            if (m is ActivateLedRpmTestMessage_ThresholdRequest r)
            {
                // Both bounds are inclusive, and the constructor does not check the value.
                // Example: with r.Max 12000, a threshold of 13000 or of -1 cancels the device
                // operation and completes with ArgumentOutOfRangeLimitException(null, 12000).
                if (rpmThreshold < 0 || rpmThreshold > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(null, r.Max));
                    return;
                }
                ClientApi.Send(new ActivateLedRpmTestMessage_Threshold(rpmThreshold));
            }
            else if (m is ActivateLedRpmTestMessage_Done)
            {
                SendResultAndComplete(null);
            }
        }
    }
}
