/*
 * Parses five integer fields from a split reply into MapId, PointId, AxisId, Min and Max; field 0
 * is skipped, and a short array or non-numeric field throws.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class CreateMapMessage_PointXRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public CreateMapMessage_PointXRequest(string[] p) {
            MapId = int.Parse(p[1]);
            PointId = int.Parse(p[2]);
            AxisId = int.Parse(p[3]);
            Min = int.Parse(p[4]);
            Max = int.Parse(p[5]);
        }

        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public int Min { get; }
        public int Max { get; }
    }
}
