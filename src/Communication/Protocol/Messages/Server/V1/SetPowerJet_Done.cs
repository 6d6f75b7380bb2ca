using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message used purely as a completion marker.
/// </summary>
public class SetPowerJet_Done : ServerMessage
{
}
