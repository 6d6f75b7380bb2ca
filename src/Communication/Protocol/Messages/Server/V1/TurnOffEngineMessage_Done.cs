/*
 * An empty server message confirming by type only, with no payload.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class TurnOffEngineMessage_Done : ServerMessage
{
}
