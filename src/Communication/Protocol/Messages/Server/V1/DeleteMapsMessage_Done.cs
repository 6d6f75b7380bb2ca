/*
 * Empty server message; nothing is parsed and no state is held.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DeleteMapsMessage_Done() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
