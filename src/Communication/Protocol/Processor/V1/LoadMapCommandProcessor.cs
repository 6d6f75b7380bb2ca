
/*
 * Abstract base for map-loading command processors, keeping the requested map id for subclasses.
 */
namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public abstract class LoadMapCommandProcessor : CommandProcessor<CommandResultData>
    {
        protected uint mapId;

        /// <summary>
        /// Every map load uses the long command timeout from the base processor.
        /// </summary>
        protected LoadMapCommandProcessor(uint mapId) : base(COMMAND_TIMEOUT_LONG, false)
        {
            this.mapId = mapId;
        }
    }
}
