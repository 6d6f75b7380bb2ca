/*
 * Carries the id of the map the error refers to. The id is parsed as a uint from p[1] or given
 * directly.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_Error : ServerMessage
{
    public uint MapId { get; }
    public ShowMapMessage_Error(string[] p) {
        MapId = uint.Parse(p[1]);
    }
    public ShowMapMessage_Error(uint mapId) {
        MapId = mapId;
    }
}
