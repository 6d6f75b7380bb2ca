/*
 * Abstract base for deleting all maps, with a 5-second timeout and no retry; subclasses handle the
 * replies. On API version 1 only a start message is sent, and the device then asks for the map
 * type. On other versions a single delete-all message is sent.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public abstract class DeleteMapsCommandProcessor : CommandProcessor<CommandResultData>
    {
        public DeleteMapsCommandProcessor() : base(COMMAND_TIMEOUT_SHORT, false)
        {
        }
        
        protected override void Process()
        {
            ClientMessage m;

            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                m = new DeleteMapsMessage_Start();
            }
            else
            {
                // This path always names the timing map type, whichever subclass runs it.
                m = new DeleteAllMapsMessage(MapType.MAP_TIMING);
            }
            ClientApi.Send(m);
        }
    }
}
