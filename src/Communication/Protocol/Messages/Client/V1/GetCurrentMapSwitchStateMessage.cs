/*
 * Client command whose payload is the single letter "U", the same letter RebootForOtaUpdate_Start
 * sends.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class GetCurrentMapSwitchStateMessage : ClientMessage {

        public GetCurrentMapSwitchStateMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("U");
        }

    }
}
