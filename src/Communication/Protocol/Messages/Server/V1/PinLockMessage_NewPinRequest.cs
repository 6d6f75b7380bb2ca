/*
 * Empty server message whose type is its only content.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_NewPinRequest() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
