/*
 * Sends only the letter "S"; V2 EnableMapSwitchMessage sends "S;" with both maps and a switch type
 * code.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class EnableMapSwitchMessage_Start : ClientMessage {

        public EnableMapSwitchMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("S");
        }

    }
}
