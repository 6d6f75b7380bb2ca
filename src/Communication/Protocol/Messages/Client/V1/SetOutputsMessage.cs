using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Wire order is shift-light flag, shift-light RPM, knock flag, then tach-out flag.
    /// </summary>
    public class SetOutputsMessage : ClientMessage {
        public SetOutputsMessage(bool shiftLightEnabled, uint shiftLightThreshold, bool knockEnabled, bool tachOutEnabled) : base() {
            Data = Encoding.ASCII.GetBytes("O;" + (shiftLightEnabled ? "1" : "0") + ";" +
                shiftLightThreshold.ToString() + ";" +
                (knockEnabled ? "1" : "0") + ";" +
                (tachOutEnabled ? "1" : "0"));
        }
    }
}
