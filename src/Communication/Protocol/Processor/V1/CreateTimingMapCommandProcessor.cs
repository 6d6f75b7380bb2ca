/*
 * Creates a timing map on the device from rpm and advance arrays plus an rpm limit, with a
 * 10-second timeout and no retry. Process starts the exchange (API version 1) or names the full
 * map id, and reports progress 0. The device then drives a sequence of requests: map id, fixed
 * advance, each point's X and Y, and the rev limiter value. Both the version-1 and version-2
 * request messages are accepted where the handler checks for both. Each point value is
 * range-checked against the limits the device sends, and any violation cancels the creation. On
 * the done message the cached timing map is created if absent and flagged for refresh.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V2;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using SparkLibrary.NET;
using CM1 = TalmeLia.Communication.Protocol.Messages.Client.V1;
using CM2 = TalmeLia.Communication.Protocol.Messages.Client.V2;
using SM1 = TalmeLia.Communication.Protocol.Messages.Server.V1;
using SM2 = TalmeLia.Communication.Protocol.Messages.Server.V2;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class CreateTimingMapCommandProcessor : CommandProcessor<CommandResultData>
    {
        private uint mapId;
        private uint[] rpm;
        private decimal[] advance;
        private uint rpmLimit;

        public CreateTimingMapCommandProcessor(uint mapId, uint[] rpm, decimal[] advance, uint rpmLimit) : base(COMMAND_TIMEOUT_LONG, false)
        {
            this.mapId = mapId;
            this.rpm = rpm;
            this.advance = advance;
            this.rpmLimit = rpmLimit;
        }

        protected override void Process()
        {
            ClientMessage m;
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                m = new CreateMapMessage_Start();
            }
            else
            {
                m = new CreateMapMessage(ClientApi.MapIdToFullId(MapType.MAP_TIMING, this.mapId));
            }
            ClientApi.Send(m);

            SendProgress(0);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            // Both protocol versions' id requests get the same reply, the full id built from the
            // timing map type and mapId.
            if (m is SM1.CreateMapMessage_IdRequest || m is SM2.CreateMapMessage_IdRequest)
            {
                ClientApi.Send(new CreateMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_TIMING, mapId)));
            }
            else if (m is CreateMapMessage_FixedAdvanceRequest)
            {
                // When the state is not timing based, the edit maximum is sent as the fixed
                // advance.
                decimal val = App.TIMINGMAP_TIMING_EDIT_MAX;
                if (state.IsTimingBased())
                {
                    // The cached static angle is clamped into the edit range. Example: if the
                    // angle is above TIMINGMAP_TIMING_EDIT_MAX, the maximum is sent; if it is
                    // below TIMINGMAP_TIMING_EDIT_MIN, the minimum is sent.
                    val = state.StaticTimingAngle;
                    if (val < App.TIMINGMAP_TIMING_EDIT_MIN)
                    {
                        val = App.TIMINGMAP_TIMING_EDIT_MIN;
                    }
                    if (val > App.TIMINGMAP_TIMING_EDIT_MAX)
                    {
                        val = App.TIMINGMAP_TIMING_EDIT_MAX;
                    }
                }
                ClientApi.Send(new CM1.CreateMapMessage_FixedAdvance(val));
            }
            else if (m is SM1.CreateMapMessage_FixedAdvance)
            {
                SM1.CreateMapMessage_FixedAdvance r = (SM1.CreateMapMessage_FixedAdvance)m;
                state.StaticTimingAngle = r.FixedAdvance;
            }
            else if (m is CreateMapMessage_PointXRequest)
            {
                CreateMapMessage_PointXRequest r = m as CreateMapMessage_PointXRequest;
                // PointId counts from 1, so point 1 reads rpm[0]; the same indexing applies to
                // advance below.
                uint rpmV = rpm[r.PointId - 1];
                if (rpmV < r.Min || rpmV > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new CreateMapMessage_PointX(rpmV));
            }
            else if (m is SM2.CreateTimingMapMessage_PointXRequest)
            {
                SM2.CreateTimingMapMessage_PointXRequest r = m as SM2.CreateTimingMapMessage_PointXRequest;
                uint rpmV = rpm[r.PointId - 1];
                if (rpmV < r.Min || rpmV > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new CM1.CreateMapMessage_PointX(rpmV));
            }
            else if (m is CreateMapMessage_PointYRequest)
            {
                CreateMapMessage_PointYRequest r = m as CreateMapMessage_PointYRequest;
                decimal advanceV = advance[r.PointId - 1];
                if (advanceV < r.Min || advanceV > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new CreateMapMessage_PointY(advanceV));
                // Example: after point 4 of an 8-entry advance array, progress is 4 / 8 = 0.5.
                SendProgress((double)r.PointId / advance.Length);
            }
            else if (m is SM2.CreateTimingMapMessage_PointYRequest)
            {
                SM2.CreateTimingMapMessage_PointYRequest r = m as SM2.CreateTimingMapMessage_PointYRequest;
                decimal advanceV = advance[r.PointId - 1];
                if (advanceV < r.Min || advanceV > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new CM1.CreateMapMessage_PointY(advanceV));
                SendProgress((double)r.PointId / advance.Length);
            }
            else if (m is CreateMapMessage_RpmLimiterValueRequest)
            {
                CreateMapMessage_RpmLimiterValueRequest r = m as CreateMapMessage_RpmLimiterValueRequest;
                uint val = rpmLimit;
                // A limit below the device's minimum is replaced by the request's maximum rather
                // than rejected. Example: an rpmLimit of 0 below that minimum sends r.Max.
                if (val < dev.GetMinimumLimiterValue())
                {
                    val = r.Max;
                }
                ClientApi.Send(new CM1.SetRevLimiterLimitMessage_Value(val));
            }
            else if (m is CreateMapMessage_Done)
            {
                var stm = state.StoredTimingMaps;
                // The new entry uses the device's point count and the current static angle; the
                // entry is then flagged whether it is new or existing.
                if (!stm.ContainsKey(mapId))
                {
                    stm.TryAdd(mapId, new DeviceTimingMap(mapId, dev.GetMapPointsCount(MapType.MAP_TIMING), state.StaticTimingAngle));
                }
                stm[mapId].RequestRefresh = true;
                SendResultAndComplete(null);
            }
        }
    }
}
