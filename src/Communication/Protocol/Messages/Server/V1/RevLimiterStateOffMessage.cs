/*
 * Has no payload; only the message type tells the receiver anything.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class RevLimiterStateOffMessage : ServerMessage
{
    public RevLimiterStateOffMessage() {}
}
