using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Opens the V1 show-map flow; the map id follows when the unit asks for it.
    /// </summary>
    public class ShowMapMessage_Start : ClientMessage {
        public ShowMapMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("s");
        }
    }

    public class ShowMapMessage_MapId : ClientMessage {
        public ShowMapMessage_MapId(string fullId) : base() {
            Data = Encoding.ASCII.GetBytes(fullId);
        }
    }
}
