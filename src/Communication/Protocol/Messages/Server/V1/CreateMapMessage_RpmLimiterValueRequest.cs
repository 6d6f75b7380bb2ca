/*
 * Reads MapId from field 1 and unsigned Min and Max from fields 2 and 3; a negative bound such as
 * "-5" makes uint.Parse throw.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class CreateMapMessage_RpmLimiterValueRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public CreateMapMessage_RpmLimiterValueRequest(string[] p) {
            MapId = int.Parse(p[1]);
            Min = uint.Parse(p[2]);
            Max = uint.Parse(p[3]);
        }

        public int MapId { get; }
        public uint Min { get; }
        public uint Max { get; }
    }
}
