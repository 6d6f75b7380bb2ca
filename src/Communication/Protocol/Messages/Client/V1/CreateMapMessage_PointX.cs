/*
 * Sends an unsigned RPM as plain decimal digits, so the payload never carries a sign or padding.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_PointX : ClientMessage {

        public CreateMapMessage_PointX(uint rpm) : base() {
            this.Data = Encoding.ASCII.GetBytes(rpm.ToString());
        }

    }
}
