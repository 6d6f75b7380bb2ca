using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; nothing beyond its type is exchanged.
/// </summary>
public class SetLastLogRecordName_NameRequest : ServerMessage
{
}
