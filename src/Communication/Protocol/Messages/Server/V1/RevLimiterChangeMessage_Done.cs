/*
 * An empty server message whose arrival alone confirms the step finished.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class RevLimiterChangeMessage_Done : ServerMessage
{
}
