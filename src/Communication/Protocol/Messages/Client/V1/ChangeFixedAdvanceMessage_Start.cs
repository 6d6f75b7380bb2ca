/*
 * Sends only the letter "h"; V2 ChangeFixedAdvanceMessage joins this letter and the value in one
 * payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ChangeFixedAdvanceMessage_Start : ClientMessage {
        public ChangeFixedAdvanceMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("h");
        }
    }
}
