/*
 * Sends the missing pulse count as plain unsigned decimal text; V2 SetEngineConfiguration sends it
 * as its fourth field.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_MissingPulses : ClientMessage {

        public SetEngineConfiguration_MissingPulses(uint missingPulses) : base() {
            this.Data = Encoding.ASCII.GetBytes(missingPulses.ToString());
        }

    }
}
