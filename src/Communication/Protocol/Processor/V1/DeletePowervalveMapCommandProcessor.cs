/*
 * Deletes one powervalve map. On API version 1 a start message is sent and the device asks for the
 * id. On other versions the full id is sent at once. Once the device confirms, the cached state is
 * updated to match the deletion. If the deleted map was the active one, the active powervalve id
 * is cleared to 0. The cached map entry is emptied, or created empty when none exists, so later
 * reads see an empty slot instead of a missing one.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class DeletePowervalveMapCommandProcessor : DeleteMapCommandProcessor
    {
        public DeletePowervalveMapCommandProcessor(uint mapId) : base(mapId)
        {
        }

        protected override void Process()
        {
            ClientMessage m;
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                m = new DeleteMapMessage_Start();
            }
            else
            {
                m = new DeleteMapMessage(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, this.mapId));
            }
            ClientApi.Send(m);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is DeleteMapMessage_IdRequest)
            {
                ClientApi.Send(new DeleteMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, mapId)));
            }
            else if (m is DeleteMapMessage_Done)
            {
                // This assumes CurrentMapIds already holds a MAP_POWERVALVE entry; a value of 0
                // stands for no active map.
                if (state.CurrentMapIds[MapType.MAP_POWERVALVE] == mapId)
                {
                    state.CurrentMapIds[MapType.MAP_POWERVALVE] = 0;
                }

                if (state.StoredPowervalveMaps.TryGetValue(mapId, out DevicePowervalveMap dpm))
                {
                    dpm.SetEmpty();
                }
                else
                {
                    // A new entry is sized with the device's point count before it is emptied and
                    // stored.
                    uint pointsCount = dev.GetMapPointsCount(MapType.MAP_POWERVALVE);
                    dpm = new DevicePowervalveMap(mapId, pointsCount);
                    dpm.SetEmpty();
                    state.StoredPowervalveMaps.TryAdd(mapId, dpm);
                }

                SendResultAndComplete(null);
            }
        }
    }
}
