using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; it holds no data of its own.
/// </summary>
public class SetPowerJet_EnabledRequest : ServerMessage
{
}
