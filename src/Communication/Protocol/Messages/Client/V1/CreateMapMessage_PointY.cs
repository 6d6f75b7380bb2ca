using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class CreateMapMessage_PointY : ClientMessage {

        /// <summary>
        /// Bare Y value text in two-decimal format: a timing point's advance or a power valve point's aperture.
        /// </summary>
        public CreateMapMessage_PointY(decimal value) : base() {
            this.Data = Encoding.ASCII.GetBytes(value.ToString(App.FLOAT_FORMAT_2));
        }

    }
}
