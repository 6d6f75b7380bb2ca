/*
 * Sends an RPM as bare decimal digits with no command letter in front; a negative value keeps its
 * minus sign.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ActivateLedRpmTestMessage_Threshold : ClientMessage {

        public ActivateLedRpmTestMessage_Threshold(int rpm) : base() {
            this.Data = Encoding.ASCII.GetBytes(rpm.ToString());
        }

    }
}
