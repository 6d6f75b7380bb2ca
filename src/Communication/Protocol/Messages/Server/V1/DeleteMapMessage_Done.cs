/*
 * Has no fields; receiving this type is the entire message.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DeleteMapMessage_Done() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
