/*
 * Sends the stroke count as plain unsigned decimal text; V2 SetEngineConfiguration carries it as
 * its second field.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_Strokes : ClientMessage {

        public SetEngineConfiguration_Strokes(uint strokes) : base() {
            this.Data = Encoding.ASCII.GetBytes(strokes.ToString());
        }

    }
}
