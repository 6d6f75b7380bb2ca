using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; only its arrival and type matter.
/// </summary>
public class SetStatorType_TypeRequest : ServerMessage
{
}
