/*
 * Sends a full map id as raw ASCII text; unlike V2 CreateMapMessage it adds no "m;" prefix.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_MapId : ClientMessage {

        public CreateMapMessage_MapId(string fullId) : base() {
            this.Data = Encoding.ASCII.GetBytes(fullId);
        }

    }
}
