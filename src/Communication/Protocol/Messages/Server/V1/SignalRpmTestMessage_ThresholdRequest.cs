/*
 * Holds one uint Max threshold, read from p[1] or passed in directly. Negative or non-numeric text
 * throws.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SignalRpmTestMessage_ThresholdRequest : ServerMessage
{
    public uint Max { get; }
    public SignalRpmTestMessage_ThresholdRequest(string[] p) {
        Max = uint.Parse(p[1]);
    }
    public SignalRpmTestMessage_ThresholdRequest(uint max) {
        Max = max;
    }
}
