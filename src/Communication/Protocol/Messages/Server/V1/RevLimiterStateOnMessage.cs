/*
 * Carries one RPM as a uint, parsed from p[1] or given directly. p[0] is never read, and negative
 * text throws.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class RevLimiterStateOnMessage : ServerMessage
{
    public uint RPM { get; }
    public RevLimiterStateOnMessage(string[] p) {
        RPM = uint.Parse(p[1]);
    }
    public RevLimiterStateOnMessage(uint rpm) {
        RPM = rpm;
    }
}
