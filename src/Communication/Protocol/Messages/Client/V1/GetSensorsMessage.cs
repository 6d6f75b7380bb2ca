/*
 * Internal client command whose payload is just the single ASCII letter "J", with no arguments.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class GetSensorsMessage : ClientMessage {

        public GetSensorsMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("J");
        }

    }
}
