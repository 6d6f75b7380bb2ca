/*
 * Holds one uint Max. It is parsed from p[1] when decoding, so p[0] is not read, or it is passed
 * straight in by the second constructor.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class RevLimiterChangeMessage_Request : ServerMessage
{
    public uint Max { get; }
    public RevLimiterChangeMessage_Request(string[] p) {
        Max = uint.Parse(p[1]);
    }
    public RevLimiterChangeMessage_Request(uint max) {
        Max = max;
    }
}
