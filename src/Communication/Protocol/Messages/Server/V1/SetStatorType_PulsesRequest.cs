using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message whose type alone is the signal it carries.
/// </summary>
public class SetStatorType_PulsesRequest : ServerMessage
{
}
