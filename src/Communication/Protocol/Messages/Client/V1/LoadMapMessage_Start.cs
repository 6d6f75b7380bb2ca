/*
 * Sends only "l"; V2 LoadMapMessage joins this letter and the map id in one payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class LoadMapMessage_Start : ClientMessage {

        public LoadMapMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("l");
        }

    }
}
