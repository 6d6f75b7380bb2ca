using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// Asks for the pulse width; p[1] and p[2] are the accepted range, as for the pickup sensor threshold.
/// </summary>
public class SetConfigurationMessage_PulseWidthRequest : ServerMessage
{
    public int Min { get; }
    public int Max { get; }
    public SetConfigurationMessage_PulseWidthRequest(string[] p) {
        Min = int.Parse(p[1]);
        Max = int.Parse(p[2]);
    }
}

/// <summary>
/// Asks for the signals per turn; p[1] and p[2] are the accepted range, as for the pickup sensor threshold.
/// </summary>
public class SetConfigurationMessage_SignalTurnRequest : ServerMessage
{
    public int Min { get; }
    public int Max { get; }
    public SetConfigurationMessage_SignalTurnRequest(string[] p) {
        Min = int.Parse(p[1]);
        Max = int.Parse(p[2]);
    }
}
