/*
 * Sends only the letter "m"; V2 CreateMapMessage sends "m;" followed by the map id instead.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_Start : ClientMessage {

        public CreateMapMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("m");
        }

    }
}
