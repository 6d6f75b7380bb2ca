/*
 * An empty server message; only its type tells the receiver anything.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetDeviceLicenseMessage_Done : ServerMessage
{
}
