/*
 * Abstract base for single-map deletion. It holds the map id and uses a 10-second timeout with no
 * retry, while subclasses send the request and handle the replies.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public abstract class DeleteMapCommandProcessor : CommandProcessor<CommandResultData>
    {
        protected uint mapId;
        protected DeleteMapCommandProcessor(uint mapId) : base(COMMAND_TIMEOUT_LONG, false)
        {
            this.mapId = mapId;
        }
    }
}
