using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message with no error code; its type is all.
/// </summary>
public class SetStatorType_Error : ServerMessage
{
}
