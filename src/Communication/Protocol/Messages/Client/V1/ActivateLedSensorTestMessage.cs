/*
 * Client command whose payload is just the ASCII letter "k"; the V2 SetQuickShiftOnMessage sends
 * "k" followed by semicolon-separated settings.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ActivateLedSensorTestMessage : ClientMessage {

        public ActivateLedSensorTestMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("k");
        }

    }
}
