/*
 * Client command whose payload is the single ASCII digit "7", carrying no arguments at all.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ExecBistMessage : ClientMessage {

        public ExecBistMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("7");
        }

    }
}
