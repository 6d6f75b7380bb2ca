using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; it confirms by type only, with no payload.
/// </summary>
public class SetSensors_Done : ServerMessage
{
}
