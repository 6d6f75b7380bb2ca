/*
 * Sets the rev limiter threshold through a two-step exchange. Process opens it with a start
 * message, and the device answers with the allowed maximum. The handler then either sends the
 * value or cancels, and it completes when the device confirms.
 */
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using ConnectedDevice.NET.Communication.Protocol;


namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SetRevLimiterThresholdCommandProcessor : CommandProcessor<CommandResultData>
    {
        private uint threshold;

        public SetRevLimiterThresholdCommandProcessor(uint threshold) : base()
        {
            this.threshold = threshold;
        }

        protected override void Process()
        {
            ClientApi.Send(new SetRevLimiterLimitMessage_Start());
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            if (m is RevLimiterChangeMessage_Request request)
            {
                // The threshold is unsigned, so only the upper bound needs checking; e.g. 12000
                // against a maximum of 10000 cancels the device operation and completes with an
                // out-of-range error reporting 0 to that maximum.
                if (threshold > request.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(0, request.Max));
                }
                else
                {
                    ClientApi.Send(new SetRevLimiterLimitMessage_Value(threshold));
                }
            }
            else if (m is RevLimiterChangeMessage_Done)
            {
                SendResultAndComplete(null, null);
            }

        }
    }
}
