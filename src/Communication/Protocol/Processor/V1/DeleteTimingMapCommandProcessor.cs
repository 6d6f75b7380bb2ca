/*
 * Deletes one timing map. On API version 1 a start message is sent and the device asks for the id.
 * On other versions the full id is sent at once. Once the device confirms, the cached state is
 * updated to match the deletion. If the deleted map was the active one, the active timing id is
 * cleared to 0. The cached map entry is emptied, or created empty with the device's point count
 * and the current static angle when none exists.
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
    public class DeleteTimingMapCommandProcessor : DeleteMapCommandProcessor
    {
        public DeleteTimingMapCommandProcessor(uint mapId) : base(mapId)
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
                m = new DeleteMapMessage(ClientApi.MapIdToFullId(MapType.MAP_TIMING, this.mapId));
            }
            ClientApi.Send(m);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is DeleteMapMessage_IdRequest)
            {
                ClientApi.Send(new DeleteMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_TIMING, mapId)));
            }
            else if (m is DeleteMapMessage_Done)
            {
                // This assumes CurrentMapIds already holds a MAP_TIMING entry; 0 stands for no
                // active map.
                if (state.CurrentMapIds[MapType.MAP_TIMING] == mapId)
                {
                    state.CurrentMapIds[MapType.MAP_TIMING] = 0;
                }

                if (state.StoredTimingMaps.TryGetValue(mapId, out DeviceTimingMap dtm))
                {
                    dtm.SetEmpty();
                }
                else
                {
                    uint pointsCount = dev.GetMapPointsCount(MapType.MAP_TIMING);
                    // The current static angle is passed in, as when timing maps are created
                    // elsewhere.
                    dtm = new DeviceTimingMap(mapId, pointsCount, state.StaticTimingAngle);
                    dtm.SetEmpty();
                    state.StoredTimingMaps.TryAdd(mapId, dtm);
                }

                SendResultAndComplete(null);
            }
        }
    }
}
