/*
 * Client command whose payload is the single ASCII letter "g", carrying no arguments at all.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetDatamonitorOffMessage : ClientMessage {

        public SetDatamonitorOffMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("g");
        }

    }
}
