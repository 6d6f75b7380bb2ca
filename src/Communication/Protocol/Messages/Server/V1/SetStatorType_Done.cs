using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message used as a marker through its type.
/// </summary>
public class SetStatorType_Done : ServerMessage
{
}
