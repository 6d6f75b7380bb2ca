/*
 * An empty server message whose type alone is the signal it carries.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetConfigurationMessage_SignalPolarityRequest : ServerMessage
{
}
