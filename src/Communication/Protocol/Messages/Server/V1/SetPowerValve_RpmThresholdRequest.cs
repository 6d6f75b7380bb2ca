using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// Asks for the activation RPM; p[1] and p[2] are the accepted range.
/// </summary>
public class SetPowerValve_RpmThresholdRequest : ServerMessage
{
    public uint Min { get; }
    public uint Max { get; }
    public SetPowerValve_RpmThresholdRequest(string[] p) {
        Min = uint.Parse(p[1]);
        Max = uint.Parse(p[2]);
    }
}
