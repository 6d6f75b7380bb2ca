/*
 * No properties or parsing; the message consists solely of its type.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DeleteMapsMessage_TypeRequest() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
