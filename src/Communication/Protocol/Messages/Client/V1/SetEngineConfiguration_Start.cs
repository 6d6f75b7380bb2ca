/*
 * Sends only the letter "B"; V2 SetEngineConfiguration sends "B;" followed by all engine fields at
 * once.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_Start : ClientMessage {

        public SetEngineConfiguration_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("B");
        }

    }
}
