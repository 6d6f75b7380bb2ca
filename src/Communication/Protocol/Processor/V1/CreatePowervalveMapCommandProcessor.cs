/*
 * Creates a powervalve map on the device from paired rpm and aperture arrays, with a 10-second
 * timeout and no retry. Process either starts the exchange (API version 1) or names the full map
 * id directly. The device then asks for the id and for each point's X and Y, and the arrays supply
 * the values after an inclusive range check. Progress is reported after each Y. On the done
 * message the cached map entry is created if needed and flagged for refresh.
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
using SM2 = TalmeLia.Communication.Protocol.Messages.Server.V2;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class CreatePowervalveMapCommandProcessor : CommandProcessor<CommandResultData>
    {
        private uint mapId;
        private uint[] rpm;
        private int[] aperture;

        public CreatePowervalveMapCommandProcessor(uint mapId, uint[] rpm, int[] aperture) : base(COMMAND_TIMEOUT_LONG, false)
        {
            this.mapId = mapId;

            this.rpm = rpm;
            this.aperture = aperture;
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
                m = new CreateMapMessage(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, this.mapId));
            }
            ClientApi.Send(m);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            // Only the version-2 id request is matched here; the reply carries the full id built
            // from the map type and mapId.
            if (m is SM2.CreateMapMessage_IdRequest)
            {
                ClientApi.Send(new CreateMapMessage_MapId(ClientApi.MapIdToFullId(MapType.MAP_POWERVALVE, mapId)));
            }
            else if (m is CreatePowervalveMapMessage_PointXRequest)
            {
                CreatePowervalveMapMessage_PointXRequest r = m as CreatePowervalveMapMessage_PointXRequest;
                // PointId counts from 1, so point 1 reads rpm[0]; the rpm array needs at least as
                // many entries as the device requests points.
                uint rpmV = rpm[r.PointId - 1];
                // A value outside the device's inclusive limits cancels the whole creation, and no
                // later points are sent.
                if (rpmV < r.Min || rpmV > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new CreateMapMessage_PointX(rpmV));
            }
            else if (m is CreatePowervalveMapMessage_PointYRequest)
            {
                CreatePowervalveMapMessage_PointYRequest r = m as CreatePowervalveMapMessage_PointYRequest;
                int apertureV = aperture[r.PointId - 1];
                if (apertureV < r.Min || apertureV > r.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(r.Min, r.Max));
                    return;
                }
                ClientApi.Send(new CreateMapMessage_PointY(apertureV));
                // Example: after point 3 of a 12-entry aperture array, progress is 3 / 12 = 0.25;
                // the last point reports 1.
                SendProgress((double)r.PointId / aperture.Length);
            }
            else if (m is CreateMapMessage_Done)
            {
                // A map the cache does not know yet is added with the device's point count, so the
                // refresh flag has an entry to act on.
                if (!state.StoredPowervalveMaps.TryGetValue(mapId, out DevicePowervalveMap dpm))
                {
                    dpm = new DevicePowervalveMap(this.mapId, dev.GetMapPointsCount(MapType.MAP_POWERVALVE));
                    state.StoredPowervalveMaps.TryAdd(this.mapId, dpm);
                }
                dpm.RequestRefresh = true;
                SendResultAndComplete(null);
            }
        }
    }
}
