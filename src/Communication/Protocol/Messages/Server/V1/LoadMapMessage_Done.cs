/*
 * Holds the unsigned map id from field 1, or one passed to the second constructor; field 0 is not
 * read.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LoadMapMessage_Done : ServerMessage
    {
        public LoadMapMessage_Done(string[] p) {
            MapId = uint.Parse(p[1]);
        }
        public LoadMapMessage_Done(uint mapId) {
			MapId = mapId;
		}

		public uint MapId { get; }
    }
}
