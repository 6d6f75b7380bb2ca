/*
 * Sends a full map id as raw ASCII text; V2 DeleteMapMessage sends the same id after "F;".
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class DeleteMapMessage_MapId : ClientMessage {

        public DeleteMapMessage_MapId(string fullId) : base() {
            this.Data = Encoding.ASCII.GetBytes(fullId);
        }

    }
}
