/*
 * Sends an advance value as bare text formatted with App.FLOAT_FORMAT_2, with no command letter;
 * the decimal separator follows the current culture.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;
using TalmeLia.Models.Maps;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_FixedAdvance : ClientMessage {

        public CreateMapMessage_FixedAdvance(decimal adv) : base() {
            this.Data = Encoding.ASCII.GetBytes(adv.ToString(App.FLOAT_FORMAT_2));
        }

    }
}
