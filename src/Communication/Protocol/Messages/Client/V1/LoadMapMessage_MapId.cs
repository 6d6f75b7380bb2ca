/*
 * Sends a full map id as raw ASCII text; V2 LoadMapMessage sends the same id after "l;".
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class LoadMapMessage_MapId : ClientMessage {

        public LoadMapMessage_MapId(string fullId) : base() {
            this.Data = Encoding.ASCII.GetBytes(fullId);
        }

    }
}
