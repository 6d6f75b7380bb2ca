/*
 * An empty server message; nothing is parsed or stored when it arrives.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetDeviceLicenseMessage_CodeRequest : ServerMessage
{
}
