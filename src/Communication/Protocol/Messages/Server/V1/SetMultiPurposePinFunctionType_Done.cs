using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; it has no fields to read.
/// </summary>
public class SetMultiPurposePinFunctionType_Done : ServerMessage
{
}
