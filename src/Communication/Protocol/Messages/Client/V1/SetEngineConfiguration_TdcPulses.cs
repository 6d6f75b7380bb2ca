/*
 * Sends the TDC pulse count as plain unsigned decimal text; V2 SetEngineConfiguration carries it
 * as its fifth field.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_TdcPulses : ClientMessage {

        public SetEngineConfiguration_TdcPulses(uint tdcPulses) : base() {
            this.Data = Encoding.ASCII.GetBytes(tdcPulses.ToString());
        }

    }
}
