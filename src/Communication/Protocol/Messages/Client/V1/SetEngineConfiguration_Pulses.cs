/*
 * Sends the pulse count as plain unsigned decimal text; V2 SetEngineConfiguration carries it as
 * the third field.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_Pulses : ClientMessage {

        public SetEngineConfiguration_Pulses(uint pulses) : base() {
            this.Data = Encoding.ASCII.GetBytes(pulses.ToString());
        }

    }
}
