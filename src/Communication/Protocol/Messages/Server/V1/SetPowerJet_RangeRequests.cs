using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// Asks for the start RPM; p[1] and p[2] are the accepted range.
/// </summary>
public class SetPowerJet_RpmThresholdStartRequest : ServerMessage
{
    public uint Min { get; }
    public uint Max { get; }
    public SetPowerJet_RpmThresholdStartRequest(string[] p) {
        Min = uint.Parse(p[1]);
        Max = uint.Parse(p[2]);
    }
}

/// <summary>
/// Asks for the stop RPM; p[1] and p[2] are the accepted range.
/// </summary>
public class SetPowerJet_RpmThresholdStopRequest : ServerMessage
{
    public uint Min { get; }
    public uint Max { get; }
    public SetPowerJet_RpmThresholdStopRequest(string[] p) {
        Min = uint.Parse(p[1]);
        Max = uint.Parse(p[2]);
    }
}

/// <summary>
/// Asks for the lower TPS bound; p[1] and p[2] are the accepted range.
/// </summary>
public class SetPowerJet_TpsMinRequest : ServerMessage
{
    public uint Min { get; }
    public uint Max { get; }
    public SetPowerJet_TpsMinRequest(string[] p) {
        Min = uint.Parse(p[1]);
        Max = uint.Parse(p[2]);
    }
}

/// <summary>
/// Asks for the upper TPS bound; p[1] and p[2] are the accepted range.
/// </summary>
public class SetPowerJet_TpsMaxRequest : ServerMessage
{
    public uint Min { get; }
    public uint Max { get; }
    public SetPowerJet_TpsMaxRequest(string[] p) {
        Min = uint.Parse(p[1]);
        Max = uint.Parse(p[2]);
    }
}
