/*
 * Activates a stored timing map on the device, using the same version 1 and V2 handshake as the
 * other map loaders. The reported id becomes the current timing map, and a placeholder entry is
 * created if needed, built with the device's static timing angle as well as its point count. After
 * a successful load the command completes and then starts a rev-limiter command that depends on
 * the newly current map. An error reply completes with a MapErrorException and starts no follow-up
 * command.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using TalmeLia.Models;
using System.Collections.Generic;
using TalmeLia.Communication.Protocol.Exceptions;

#pragma warning disable CS0219, CS0168, CS8625

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class LoadTimingMapCommandProcessor: LoadMapCommandProcessor
    {
        public LoadTimingMapCommandProcessor(uint mapId) : base(mapId)
        {

        }

        protected override void Process()
        {
            ClientMessage startMsg;
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                startMsg = new LoadMapMessage_Start();
            }
            else
            {
                startMsg = new TalmeLia.Communication.Protocol.Messages.Client.V2.LoadMapMessage(ClientApi.MapIdToFullId(MapType.MAP_TIMING, mapId));
            }

            ClientApi.Send(startMsg);
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is LoadMapMessage_IdRequest)
            {
                ClientApi.Send(new LoadMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_TIMING, mapId)));
            }
            else if (m is  LoadMapMessage_Done)
            {
                LoadMapMessage_Done msg = (LoadMapMessage_Done)m;

                if (!state.StoredTimingMaps.ContainsKey(msg.MapId))
                {
                    // Timing placeholders also take the device's StaticTimingAngle, unlike the
                    // injector and powervalve maps.
                    DeviceTimingMap map = new DeviceTimingMap(msg.MapId, dev.GetMapPointsCount(MapType.MAP_TIMING), dev.State.StaticTimingAngle);
                    map.RequestRefresh = true;
                    state.StoredTimingMaps.TryAdd(msg.MapId, map);
                }
                state.CurrentMapIds[MapType.MAP_TIMING] = msg.MapId;



                SendResultAndComplete();

                // Runs after completion and relies on CurrentMapIds having been set above, so
                // GetCurrentMap returns the map just loaded. The limiter is enabled only when its
                // RpmLimit is above zero; for example, 0 gives false and 9000 gives true.
                SetRevLimiterCommandProcessor revCmd = new SetRevLimiterCommandProcessor((state.GetCurrentMap(MapType.MAP_TIMING) as TimingMap).RpmLimit > 0);
                revCmd.Start();
            }
            else if (m is LoadMapMessage_Error msg)
            {

                if (!state.StoredTimingMaps.ContainsKey(msg.MapId))
                {
                    DeviceTimingMap map = new DeviceTimingMap(msg.MapId, dev.GetMapPointsCount(MapType.MAP_TIMING), state.StaticTimingAngle);
                    state.StoredTimingMaps.TryAdd(msg.MapId, map);
                }
                state.CurrentMapIds[MapType.MAP_TIMING] = msg.MapId;


                SendResultAndComplete(exception: new MapErrorException());

            }

        }

    }
}
