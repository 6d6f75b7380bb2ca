/*
 * Makes a stored injector map the active one on the device. API version 1 uses a two-step
 * handshake, while other versions send one message that carries the full map id. With version 1
 * the device answers with LoadMapMessage_IdRequest, and the handler replies with the id. On
 * LoadMapMessage_Done or LoadMapMessage_Error, the id the device reports becomes the current
 * injector map, and an empty local entry is created if none exists. Done completes normally; Error
 * completes with a MapErrorException.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using TalmeLia.Models;
using System.Collections.Generic;
using TalmeLia.Communication.Protocol.Exceptions;

#pragma warning disable CS8625, CS0168

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class LoadInjectorMapCommandProcessor: LoadMapCommandProcessor
    {
        public LoadInjectorMapCommandProcessor(uint mapId) : base(mapId)
        {

        }

        protected override void Process()
        {
            ClientMessage startMsg;
            // Version 1 sends only a start message here; the map id is sent later, when the device
            // asks for it.
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                startMsg = new LoadMapMessage_Start();
            }
            else
            {
                startMsg = new TalmeLia.Communication.Protocol.Messages.Client.V2.LoadMapMessage(ClientApi.MapIdToFullId(MapType.MAP_INJECTOR, mapId));
            }

            ClientApi.Send(startMsg);
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is LoadMapMessage_IdRequest)
            {
                ClientApi.Send(new LoadMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_INJECTOR, mapId)));
            }
            else if (m is  LoadMapMessage_Done)
            {
                LoadMapMessage_Done msg = (LoadMapMessage_Done)m;

                if (!state.StoredInjectorMaps.ContainsKey(msg.MapId))
                {
                    DeviceInjectorMap map = new DeviceInjectorMap(msg.MapId, dev.GetMapPointsCount(MapType.MAP_INJECTOR));
                    // Only a newly created entry is flagged for refresh; an entry that already
                    // exists keeps its flag untouched.
                    map.RequestRefresh = true;
                    state.StoredInjectorMaps.TryAdd(msg.MapId, map);
                }
                state.CurrentMapIds[MapType.MAP_INJECTOR] = msg.MapId;

                SendResultAndComplete();

            }
            else if (m is LoadMapMessage_Error msg)
            {

                if (!state.StoredInjectorMaps.ContainsKey(msg.MapId))
                {
                    // On error a placeholder entry is still created, but without the refresh flag
                    // that the Done branch sets.
                    DeviceInjectorMap map = new DeviceInjectorMap(msg.MapId, dev.GetMapPointsCount(MapType.MAP_INJECTOR));
                    state.StoredInjectorMaps.TryAdd(msg.MapId, map);
                }
                // The current id is updated even on error, using the id from the device's message
                // rather than the requested mapId.
                state.CurrentMapIds[MapType.MAP_INJECTOR] = msg.MapId;

                SendResultAndComplete(exception: new MapErrorException());

            }

        }

    }
}
