/*
 * An empty server message; receiving it carries no data beyond its type.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetConfigurationMessage_IgnitionTypeRequest : ServerMessage
{
}
