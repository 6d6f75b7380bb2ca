/*
 * Sends the ignition's Id as text, not the object itself; V2 SetEngineConfiguration carries the
 * same Id as its first field.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_Type : ClientMessage {

        public SetEngineConfiguration_Type(EngineIgnition ignition) : base() {
            this.Data = Encoding.ASCII.GetBytes(ignition.Id.ToString());
        }

    }
}
