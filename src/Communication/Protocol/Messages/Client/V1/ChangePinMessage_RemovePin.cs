/*
 * Sends the single underscore character as the whole payload, with no command letter or separator
 * in front.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class ChangePinMessage_RemovePin : ClientMessage {
        public ChangePinMessage_RemovePin() : base() {
            Data = Encoding.ASCII.GetBytes("_");
        }
    }
}
