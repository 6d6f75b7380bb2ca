/*
 * Client command whose payload is the single ASCII letter "T", carrying no arguments at all.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class DisableMapSwitchMessage : ClientMessage {

        public DisableMapSwitchMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("T");
        }

    }
}
