using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetSignalRpmTestOffMessage : ClientMessage {
        public SetSignalRpmTestOffMessage() : base() {
            Data = Encoding.ASCII.GetBytes("X");
        }
    }

    /// <summary>
    /// Opens the V1 signal test flow; the threshold follows when the unit asks for it.
    /// </summary>
    public class SetSignalRpmTestOnMessage_Start : ClientMessage {
        public SetSignalRpmTestOnMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("j");
        }
    }

    public class SetSignalRpmTestOnMessage_Threshold : ClientMessage {
        public SetSignalRpmTestOnMessage_Threshold(int rpm) : base() {
            Data = Encoding.ASCII.GetBytes(rpm.ToString());
        }
    }
}
