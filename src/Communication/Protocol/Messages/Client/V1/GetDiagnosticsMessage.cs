/*
 * Internal client command whose payload is the single ASCII digit "5"; only this assembly can
 * build it.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetDiagnosticsMessage : ClientMessage {

        public GetDiagnosticsMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("5");
        }

    }
}
