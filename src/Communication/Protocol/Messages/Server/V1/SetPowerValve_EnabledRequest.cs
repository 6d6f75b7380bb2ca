using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; only the type matters to the receiver.
/// </summary>
public class SetPowerValve_EnabledRequest : ServerMessage
{
}
