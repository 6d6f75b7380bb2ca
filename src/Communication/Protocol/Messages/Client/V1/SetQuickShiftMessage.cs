using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Opens the V1 quick-shift flow; the cut-off delay follows when the unit asks for it.
    /// </summary>
    public class SetQuickShiftOnMessage_Start : ClientMessage {
        public SetQuickShiftOnMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("k");
        }
    }

    public class SetQuickShiftOnMessage_Delay : ClientMessage {
        public SetQuickShiftOnMessage_Delay(uint delay) : base() {
            Data = Encoding.ASCII.GetBytes(delay.ToString());
        }
    }

    public class SetQuickShiftOffMessage : ClientMessage {
        public SetQuickShiftOffMessage() : base() {
            Data = Encoding.ASCII.GetBytes("Q");
        }
    }
}
