/*
 * Turns the map switch on or off. Disabling sends one message and completes once a state message
 * reports the switch as off. Enabling on API version 1 starts an exchange in which the device asks
 * first for the first map id and then for the second; later versions send both ids and the switch
 * type at once. An enabling command completes only when the device reports the timing map it
 * loaded, either successfully or with an error, and in both cases that id becomes the current
 * timing map.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetMapSwitchCommandProcessor : CommandProcessor<CommandResultData>
{
    private bool Enabled;
    private uint FirstMap;
    private uint SecondMap;
    private SwitchType SwType;

    /// <summary>
    /// The map ids and switch type are used only when enabling; a disabling command ignores them.
    /// </summary>
    public SetMapSwitchCommandProcessor(bool enabled, uint firstMap = 0, uint secondMap = 0, SwitchType switchType = SwitchType.TWOSTATE)
    {
        Enabled = enabled;
        FirstMap = firstMap;
        SecondMap = secondMap;
        SwType = switchType;
    }

    protected override void Process()
    {
        ClientMessage message;
        SparkDevice device = AppState.ConnectedDevice;

        if (Enabled)
        {
            if (device.GetApiVersion() == 1)
            {
                message = new EnableMapSwitchMessage_Start();
            }
            else
            {
                message = new EnableMapSwitchMessage(FirstMap, SecondMap, SwType);
            }
            ClientApi.Send(message);
        }
        else
        {
            ClientApi.Send(new DisableMapSwitchMessage());
        }
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        if (m is EnableMapSwitchMessage_Map1Request)
        {
            ClientApi.Send(new EnableMapSwitchMessage_Map1(FirstMap));
        }
        else if (m is EnableMapSwitchMessage_Map2Request)
        {
            ClientApi.Send(new EnableMapSwitchMessage_Map2(SecondMap));
        }
        else if (m is MapSwitchStateMessage msg)
        {
            s.MapSwitch.Enabled = msg.Enabled;
            s.MapSwitch.FirstMapId = msg.FirstMapId;
            s.MapSwitch.SecondMapId = msg.SecondMapId;
            s.MapSwitch.SwitchType = msg.SwType;

            // A state message showing the switch on updates state but keeps the command waiting
            // for the map load result.
            if (!s.MapSwitch.Enabled)
            {
                SendResultAndComplete();
            }
        }
        else if (m is LoadMapMessage_Done ldm)
        {
            // A map id not yet stored is added as a new timing map, sized from the device's timing
            // map point count and flagged for refresh; an already stored map keeps its refresh
            // flag as it was.
            if (!s.StoredTimingMaps.ContainsKey(ldm.MapId))
            {
                DeviceTimingMap dmap = new DeviceTimingMap(ldm.MapId, dev.GetMapPointsCount(MapType.MAP_TIMING), dev.State.StaticTimingAngle);
                dmap.RequestRefresh = true;
                s.StoredTimingMaps.TryAdd(ldm.MapId, dmap);
            }
            s.CurrentMapIds[MapType.MAP_TIMING] = ldm.MapId;
            SendResultAndComplete();
        }
        else if (m is LoadMapMessage_Error le)
        {
            if (!s.StoredTimingMaps.ContainsKey(le.MapId))
            {
                DeviceTimingMap dmap = new DeviceTimingMap(le.MapId, dev.GetMapPointsCount(MapType.MAP_TIMING), dev.State.StaticTimingAngle);
                s.StoredTimingMaps.TryAdd(le.MapId, dmap);
            }
            s.CurrentMapIds[MapType.MAP_TIMING] = le.MapId;
            // After a load error the map is flagged for refresh whether it was just added or
            // already stored, and the command fails with a map error.
            s.StoredTimingMaps[le.MapId].RequestRefresh = true;
            SendResultAndComplete(null, new MapErrorException());
        }
    }
}
