using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1.Diagnostics;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetCountersMessage : ClientMessage {

        /// <summary>
        /// Single-byte "f" that asks for the counters.
        /// </summary>
        public GetCountersMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("f");
        }

    }
}
