/*
 * An empty server message that carries no error details, only its type.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetDeviceLicenseMessage_Error : ServerMessage
{
}
