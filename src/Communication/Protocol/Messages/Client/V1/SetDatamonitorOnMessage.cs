/*
 * Client command whose payload is the single ASCII letter "d", carrying no arguments at all.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetDatamonitorOnMessage : ClientMessage {

        public SetDatamonitorOnMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("d");
        }

    }
}
