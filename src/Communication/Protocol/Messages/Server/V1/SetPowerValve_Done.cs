using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message whose arrival alone signals the step ended.
/// </summary>
public class SetPowerValve_Done : ServerMessage
{
}
