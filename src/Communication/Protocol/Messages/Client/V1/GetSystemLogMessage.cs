/*
 * Internal client command whose payload is the single ASCII digit "0"; only this assembly can
 * build it.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetSystemLogMessage : ClientMessage {

        public GetSystemLogMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("0");
        }

    }
}
