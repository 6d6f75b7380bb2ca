using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message that reports its condition by type only.
/// </summary>
public class SetPowerJet_ErrorNoMap : ServerMessage
{
}
