using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message carrying nothing beyond its own type.
/// </summary>
public class SetPowerValve_TypeRequest : ServerMessage
{
}
