using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// An empty server message; only its type carries any meaning here.
/// </summary>
public class SetPowerJet_ActivationModeRequest : ServerMessage
{
}
