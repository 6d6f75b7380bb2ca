/*
 * Carries one unsigned map id, taken from field 0 when parsed or given directly to the second
 * constructor.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class InjectorStatusMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public InjectorStatusMessage(string[] p) {
            MapId = uint.Parse(p[0]);
        }
        public InjectorStatusMessage(uint mapId) {
			MapId = mapId;
		}

		public uint MapId { get; }
    }
}
