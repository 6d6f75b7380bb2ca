/*
 * Holds one unsigned map id, parsed from field 1 of the reply or passed in directly by the second
 * constructor.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoMapChangeMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public DatamonitorInfoMapChangeMessage(string[] p) {
            MapId = uint.Parse(p[1]);
        }

        public DatamonitorInfoMapChangeMessage(uint mapId) {
            MapId = mapId;
        }

        public uint MapId { get; }
    }
}
