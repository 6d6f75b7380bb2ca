using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; the type itself is the whole payload.
/// </summary>
public class SetLastLogRecordName_Done : ServerMessage
{
}
