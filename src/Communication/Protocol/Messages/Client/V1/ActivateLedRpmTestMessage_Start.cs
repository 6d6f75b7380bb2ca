/*
 * Client command whose whole payload is the single ASCII letter "j", with no separator or value
 * attached.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ActivateLedRpmTestMessage_Start : ClientMessage {

        public ActivateLedRpmTestMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("j");
        }

    }
}
