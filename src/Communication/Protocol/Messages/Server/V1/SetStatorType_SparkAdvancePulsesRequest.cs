using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; no values are decoded from it.
/// </summary>
public class SetStatorType_SparkAdvancePulsesRequest : ServerMessage
{
}
