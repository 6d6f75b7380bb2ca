/*
 * Client command whose payload is the single ASCII letter "R"; it is internal, so only this
 * assembly builds it.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetConfigurationMessage : ClientMessage {

        public GetConfigurationMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("R");
        }

    }
}
