using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message whose type alone reports the result.
/// </summary>
public class SetLauchCtrl_Done : ServerMessage
{
}
