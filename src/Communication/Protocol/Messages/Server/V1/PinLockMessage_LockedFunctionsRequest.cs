/*
 * Memberless server message; nothing is read from the reply fields.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_LockedFunctionsRequest() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
