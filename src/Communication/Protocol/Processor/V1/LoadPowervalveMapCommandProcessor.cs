/*
 * Activates a stored powervalve map on the device. It follows the same handshake as the other map
 * loaders: a version 1 start message followed by the id on request, or a single V2 message
 * carrying the full id. The id the device reports in LoadMapMessage_Done or LoadMapMessage_Error
 * is recorded as the current powervalve map. If no local entry exists, a placeholder sized by the
 * device's point count is added. Done completes normally, and Error completes with a
 * MapErrorException.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using TalmeLia.Models;
using System.Collections.Generic;
using TalmeLia.Communication.Protocol.Exceptions;

#pragma warning disable CS0168, CS8625

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class LoadPowervalveMapCommandProcessor: LoadMapCommandProcessor
    {
        public LoadPowervalveMapCommandProcessor(uint mapId) : base(mapId)
        {

        }

        protected override void Process()
        {
            ClientMessage startMsg;
            // With API version 1 the id is not part of the start message; it goes out in answer to
            // LoadMapMessage_IdRequest.
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                startMsg = new LoadMapMessage_Start();
            }
            else
            {
                startMsg = new TalmeLia.Communication.Protocol.Messages.Client.V2.LoadMapMessage(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, mapId));
            }

            ClientApi.Send(startMsg);
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is LoadMapMessage_IdRequest)
            {
                // The full id is built from the map type and the constructor's mapId, the same way
                // as in the V2 start message.
                ClientApi.Send(new LoadMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, mapId)));
            }
            else if (m is  LoadMapMessage_Done)
            {
                LoadMapMessage_Done msg = (LoadMapMessage_Done)m;

                if (!state.StoredPowervalveMaps.ContainsKey(msg.MapId))
                {
                    DevicePowervalveMap map = new DevicePowervalveMap(msg.MapId, dev.GetMapPointsCount(MapType.MAP_POWERVALVE));
                    // Only a placeholder created here gets the refresh flag; existing entries are
                    // left as they are.
                    map.RequestRefresh = true;
                    state.StoredPowervalveMaps.TryAdd(msg.MapId, map);
                }
                state.CurrentMapIds[MapType.MAP_POWERVALVE] = msg.MapId;

                SendResultAndComplete();

            }
            else if (m is LoadMapMessage_Error msg)
            {

                if (!state.StoredPowervalveMaps.ContainsKey(msg.MapId))
                {
                    DevicePowervalveMap map = new DevicePowervalveMap(msg.MapId, dev.GetMapPointsCount(MapType.MAP_POWERVALVE));
                    // The error branch adds the placeholder without the refresh flag, then still
                    // switches the current id.
                    state.StoredPowervalveMaps.TryAdd(msg.MapId, map);
                }
                state.CurrentMapIds[MapType.MAP_POWERVALVE] = msg.MapId;

                SendResultAndComplete(exception: new MapErrorException());

            }

        }

    }
}
