/*
 * Parameterless, field-free server message, recognized solely by its type.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_PinRemoved() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
