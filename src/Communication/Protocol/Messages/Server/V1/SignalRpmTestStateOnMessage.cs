/*
 * Holds a signed int RPM from p[1], unlike the rev-limiter state message, which uses uint.
 * Negative values are therefore accepted.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SignalRpmTestStateOnMessage : ServerMessage
{
    public int RPM { get; }
    public SignalRpmTestStateOnMessage(string[] p) {
        RPM = int.Parse(p[1]);
    }
    public SignalRpmTestStateOnMessage(int rpm) {
        RPM = rpm;
    }
}
