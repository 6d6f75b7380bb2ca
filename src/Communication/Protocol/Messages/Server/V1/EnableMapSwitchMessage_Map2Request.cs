/*
 * Same empty shape as the Map1 request, differing only by type.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class EnableMapSwitchMessage_Map2Request() : ServerMessage()
    {
    }
}
