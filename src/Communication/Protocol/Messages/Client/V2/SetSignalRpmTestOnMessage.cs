/*
 * Sends "j;" followed by the RPM; V1 sent "j" and the threshold as two separate payloads.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2 {
    public class SetSignalRpmTestOnMessage : ClientMessage {

        public SetSignalRpmTestOnMessage(int rpm) : base() {
            this.Data = Encoding.ASCII.GetBytes("j;" + rpm.ToString());
        }

    }
}
