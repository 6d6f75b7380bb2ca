using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message carrying no values, only its type.
/// </summary>
public class SetMultiPurposePinFunctionType_TypeRequest : ServerMessage
{
}
