using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; receiving this type is the entire signal.
/// </summary>
public class SetOutputs_Done : ServerMessage
{
}
