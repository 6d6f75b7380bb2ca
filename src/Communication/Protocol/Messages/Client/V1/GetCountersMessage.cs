/*
 * Internal client command whose payload is just the single ASCII letter "f", with no arguments.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetCountersMessage : ClientMessage {

        public GetCountersMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("f");
        }

    }
}
