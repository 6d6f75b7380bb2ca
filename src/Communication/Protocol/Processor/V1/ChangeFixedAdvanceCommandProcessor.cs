/*
 * Sets the fixed ignition advance. On API version 1 the device is started, asks for the value with
 * its limits, and receives it after an inclusive range check. On any other version the value
 * travels in the first message. On the done message the cached StaticTimingAngle is updated and
 * every stored timing map is flagged for refresh.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class ChangeFixedAdvanceCommandProcessor : CommandProcessor<CommandResultData>
    {
        private decimal advance;

        public ChangeFixedAdvanceCommandProcessor(decimal advance)
        {
            this.advance = advance;
        }

        protected override void Process()
        {
            ClientMessage m;
            // Only version 1 uses the start-then-request exchange; every other version takes the
            // single-message path.
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                m = new ChangeFixedAdvanceMessage_Start();
            }
            else
            {
                m = new ChangeFixedAdvanceMessage(advance);
            }
            ClientApi.Send(m);
        }

        protected override void OnMessageReceived(SparkDevice s, ServerMessage m)
        {
            if (m is ChangeFixedAdvanceMessage_Request r)
            {
                // Example: with Min -5 and Max 40, an advance of 45 cancels the device operation
                // and completes with the limits as the error instead of sending the value.
                if (advance < r.Min || advance > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new ChangeFixedAdvanceMessage_Value(advance));
            }
            else if(m is ChangeFixedAdvanceMessage_Done)
            {
                var state = AppState.ConnectedDevice.State;
                state.StaticTimingAngle = advance;
                // Null map entries are skipped; the others are refetched on their next refresh.
                foreach (var tdm in state.StoredTimingMaps.Values)
                {
                    if (tdm != null)
                    {
                        tdm.RequestRefresh = true;
                    }
                }
                SendResultAndComplete(null);
            }
        }
    }
}
