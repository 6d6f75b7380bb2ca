/*
 * Internal client command whose payload is the single ASCII letter "H", carrying no arguments at
 * all.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetLogRecordStateMessage : ClientMessage {

        public GetLogRecordStateMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("H");
        }

    }
}
