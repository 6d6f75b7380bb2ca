/*
 * Carries nothing beyond its type and is constructed without any reply fields.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class EnableMapSwitchMessage_Map1Request() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
