/*
 * Sends the PIN text unchanged as ASCII; non-ASCII characters become "?" and a null PIN throws.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class ChangePinMessage_SetNewPin : ClientMessage {
        public ChangePinMessage_SetNewPin(string pin) : base() {
            Data = Encoding.ASCII.GetBytes(pin);
        }
    }
}
