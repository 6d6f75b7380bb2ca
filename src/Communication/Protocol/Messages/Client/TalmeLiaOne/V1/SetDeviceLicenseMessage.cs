using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.TalmeLiaOne.V1 {
    /// <summary>
    /// Opens the licence flow; the code follows when the unit asks for it.
    /// </summary>
    public class SetDeviceLicenseMessage_Start : ClientMessage {
        public SetDeviceLicenseMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("A");
        }
    }

    public class SetDeviceLicenseMessage_Code : ClientMessage {
        public SetDeviceLicenseMessage_Code(uint code) : base() {
            Data = Encoding.ASCII.GetBytes(code.ToString());
        }
    }
}
