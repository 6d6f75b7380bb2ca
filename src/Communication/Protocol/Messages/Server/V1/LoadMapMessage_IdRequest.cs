/*
 * Server message with no payload; its type alone conveys the request.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LoadMapMessage_IdRequest() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
