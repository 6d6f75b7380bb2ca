/*
 * Same layout as the PointX request, but Min and Max are decimals parsed with App.FLOAT_FORMAT_2;
 * fields 1 to 3 stay integers, field 0 is ignored, and bad input throws.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class CreateMapMessage_PointYRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public CreateMapMessage_PointYRequest(string[] p) {
            MapId = int.Parse(p[1]);
            PointId = int.Parse(p[2]);
            AxisId = int.Parse(p[3]);
            Min = decimal.Parse(p[4], App.FLOAT_FORMAT_2);
            Max = decimal.Parse(p[5], App.FLOAT_FORMAT_2);
        }

        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public decimal Min { get; }
        public decimal Max { get; }
    }
}
