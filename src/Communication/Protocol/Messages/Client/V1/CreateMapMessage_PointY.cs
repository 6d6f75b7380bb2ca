using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_PointY : ClientMessage {

        /// <summary>
        /// Bare advance text in two-decimal format for a point's Y value.
        /// </summary>
        public CreateMapMessage_PointY(decimal adv) : base() {
            this.Data = Encoding.ASCII.GetBytes(adv.ToString(App.FLOAT_FORMAT_2));
        }

    }
}
