/*
 * An empty server message; only its type is meaningful to the receiver.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetConfigurationMessage_BatteryRequest : ServerMessage
{
}
