/*
 * Holds no values; only its type distinguishes it.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_PinWrong() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
