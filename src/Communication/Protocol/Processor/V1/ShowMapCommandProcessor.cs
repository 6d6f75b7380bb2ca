/*
 * Reads one stored timing or powervalve map from the device into the shared device state. Under
 * API version 1, Process opens with a start message and answers the device's ID request; otherwise
 * one message carries the full map ID. Points then arrive one at a time, are written into the
 * device state's stored-map dictionary, and report progress. Timing reads finish on a settings
 * message, and powervalve reads finish on the point whose ID equals the point count. A map error
 * completes with that map and MapErrorException.
 */
using System.Collections.Concurrent;

using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Exceptions;

using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;


namespace TalmeLia.Communication.Protocol.Processor.V1
{
    /// <summary>
    /// Shares the map ID and result field between the two map kinds and passes the long command
    /// timeout to the base processor.
    /// </summary>
    public abstract class ShowMapCommandProcessor : CommandProcessor<ShowMapCommandProcessor.ShowMapCommandResultData>
    {
        public class ShowMapCommandResultData : CommandResultData
        {
            /// <summary>
            /// Set only when a read completes; on a map error it still refers to the map entry
            /// stored for that ID.
            /// </summary>
            public IDeviceMap? Map;
        }

        protected uint mapId;
        protected ShowMapCommandResultData result;

        public ShowMapCommandProcessor(uint mapId) : base(COMMAND_TIMEOUT_LONG, false)
        {
            this.mapId = mapId;
        }
    }

    public class ShowTimingMapCommandProcessor : ShowMapCommandProcessor
    {

        public ShowTimingMapCommandProcessor(uint mapId) : base(mapId)
        {
        }

        protected override void Process()
        {
            ClientMessage? m;
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                m = new ShowMapMessage_Start();
            }
            else
            {
                // The short map ID is combined with the map type through MapIdToFullId, and the
                // same full ID answers the version-1 ID request.
                m = new ShowMapMessage(ClientApi.MapIdToFullId(MapType.MAP_TIMING, mapId));
            }
            ClientApi.Send(m);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState ds = dev.State;

            if (m is ShowMapMessage_IdRequest)
            {
                ClientApi.Send(
                    new ShowMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_TIMING, mapId))
                );
            }
            else if (m is ShowMapMessage_TimingPoint point)
            {

                uint mapPointsCount = dev.GetMapPointsCount(MapType.MAP_TIMING);

                ConcurrentDictionary<uint, DeviceTimingMap> maps = ds.StoredTimingMaps;
                try
                {
                    // The first point of a map not yet stored creates an empty map sized to the
                    // device's timing point count.
                    if (!maps.ContainsKey(point.MapId))
                    {
                        maps.TryAdd(point.MapId, new DeviceTimingMap(point.MapId, dev.GetMapPointsCount(MapType.MAP_TIMING), dev.State.StaticTimingAngle));
                    }

                    maps[point.MapId].SetPoint(point.PointId, new object[] { point.RPM, point.Timing });
                    // Point IDs run up to the point count, so the point whose ID equals it is the
                    // last one and clears the refresh flag.
                    if (point.PointId == mapPointsCount)
                    {
                        maps[point.MapId].RequestRefresh = false;
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    // Only an index error while storing the point becomes a protocol error, and
                    // this branch does not keep the original exception.
                    throw new ProtocolException("Received invalid point " + point.PointId);
                }

                // Progress is the point ID over the count, e.g. point 8 of 16 reports 0.5.
                SendProgress((double)point.PointId / mapPointsCount);
            }
            else if (m is ShowMapMessage_TimingSettings settings)
            {
                ConcurrentDictionary<uint, DeviceTimingMap> maps = ds.StoredTimingMaps;

                // Settings for a map that no point has created are treated as a protocol error.
                if (!maps.ContainsKey(settings.MapId))
                {
                    throw new ProtocolException("Received invalid map ID " + settings.MapId);
                }

                // The limiter RPM from the settings message is stored on the map before it is
                // returned, and this message is what finishes a timing read.
                maps[settings.MapId].RpmLimit = settings.LimiterRpm;

                result = new ShowMapCommandResultData();
                result.Map = maps[settings.MapId];
                SendResultAndComplete(result, null);

            }
            else if (m is ShowMapMessage_Error error)
            {

                ConcurrentDictionary<uint, DeviceTimingMap> maps = ds.StoredTimingMaps;
                // Any stored copy is replaced with an empty map whose refresh flag is cleared, so
                // the failure yields a blank map rather than earlier points.
                maps[error.MapId] = new DeviceTimingMap(error.MapId, dev.GetMapPointsCount(MapType.MAP_TIMING), dev.State.StaticTimingAngle);
                result = new ShowMapCommandResultData();

                maps[error.MapId].RequestRefresh = false;
                result.Map = maps[error.MapId];

                SendResultAndComplete(result, new MapErrorException());
            }
        }
    }

    public class ShowPowervalveMapCommandProcessor : ShowMapCommandProcessor
    {

        public ShowPowervalveMapCommandProcessor(uint mapId) : base(mapId)
        {
        }

        protected override void Process()
        {
            ClientMessage? m = null;
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                m = new ShowMapMessage_Start();
            }
            else
            {
                m = new ShowMapMessage(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, mapId));
            }
            ClientApi.Send(m);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState ds = dev.State;
            if (m is ShowMapMessage_IdRequest)
            {
                ClientApi.Send(
                    new ShowMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, mapId))
                );
            }
            else if (m is ShowMapMessage_PowervalvePoint point)
            {

                uint mapPointsCount = dev.GetMapPointsCount(MapType.MAP_POWERVALVE);

                ConcurrentDictionary<uint, DevicePowervalveMap> maps = ds.StoredPowervalveMaps;
                try
                {
                    if (!maps.ContainsKey(point.MapId))
                    {
                        maps.TryAdd(point.MapId, new DevicePowervalveMap(point.MapId, dev.GetMapPointsCount(MapType.MAP_POWERVALVE)));
                    }

                    maps[point.MapId].SetPoint(point.PointId, new object[] { point.RPM, point.Aperture });

                    if (point.PointId == mapPointsCount)
                    {
                        maps[point.MapId].RequestRefresh = false;
                    }
                }
                catch (IndexOutOfRangeException e)
                {
                    throw new ProtocolException("Received invalid point " + point.PointId, e);
                }

                SendProgress((double)point.PointId / mapPointsCount);

                // Powervalve reads have no settings message, so the last point both clears the
                // refresh flag and completes the command with the stored map.
                if (point.PointId == mapPointsCount)
                {
                    result = new ShowMapCommandResultData();

                    result.Map = maps[point.MapId];

                    SendResultAndComplete(result, null);
                }
            }
            else if (m is ShowMapMessage_Error error)
            {

                ConcurrentDictionary<uint, DevicePowervalveMap> maps = ds.StoredPowervalveMaps;
                // Unlike the timing error path, an existing stored map is kept and only a missing
                // one is created empty.
                if (!maps.ContainsKey(error.MapId))
                {
                    maps.TryAdd(error.MapId, new DevicePowervalveMap(error.MapId, dev.GetMapPointsCount(MapType.MAP_POWERVALVE)));
                }

                result = new ShowMapCommandResultData();

                result.Map = maps[error.MapId];

                SendResultAndComplete(result, new MapErrorException());
            }
        }
    }
}
