/*
 * Sends an advance value as bare text formatted with App.FLOAT_FORMAT_2, without a command letter;
 * the decimal separator follows the current culture.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ChangeFixedAdvanceMessage_Value : ClientMessage {
        public ChangeFixedAdvanceMessage_Value(decimal adv) : base() {
            Data = Encoding.ASCII.GetBytes(adv.ToString(App.FLOAT_FORMAT_2));
        }
    }
}
