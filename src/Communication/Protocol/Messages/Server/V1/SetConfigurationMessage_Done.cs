/*
 * An empty server message, used only as a marker through its type.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetConfigurationMessage_Done : ServerMessage
{
}
