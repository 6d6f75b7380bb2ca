/*
 * Sends an int threshold as bare decimal text with no prefix; a negative value keeps its minus
 * sign.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_PowervalveRpmThreshold : ClientMessage {

        public CreateMapMessage_PowervalveRpmThreshold(int thr) : base() {
            this.Data = Encoding.ASCII.GetBytes(thr.ToString());
        }

    }
}
