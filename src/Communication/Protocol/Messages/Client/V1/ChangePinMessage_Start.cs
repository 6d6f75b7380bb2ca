/*
 * Sends only "P"; V2 ChangePinMessage sends "P;" plus the PIN in a single payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class ChangePinMessage_Start : ClientMessage {

        public ChangePinMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("P");
        }

    }
}
