using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; nothing is parsed when it is received.
/// </summary>
public class SetStatorType_MissingPulsesRequest : ServerMessage
{
}
