/*
 * Client command carrying only the ASCII letter "q", with no arguments, as a fixed one-byte
 * payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CancelOperationMessage : ClientMessage {

        public CancelOperationMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("q");
        }

    }
}
