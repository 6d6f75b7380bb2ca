/*
 * An empty server message; only its type is meaningful.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_IdRequest : ServerMessage
{
}
