/*
 * An empty server message; only its type carries meaning.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SignalRpmTestStateOffMessage : ServerMessage
{
}
