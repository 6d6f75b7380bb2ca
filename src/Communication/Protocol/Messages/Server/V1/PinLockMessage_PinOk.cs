/*
 * No data members; constructed without parameters and identified purely by type.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_PinOk() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
