using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetLaunchCtrlMessage : ClientMessage {

        /// <summary>
        /// Wire order is enabled flag, RPM, time in two-decimal format, then d and p.
        /// </summary>
        public SetLaunchCtrlMessage(bool e, ushort rpm, float t, uint d, uint p) : base() {
            this.Data = Encoding.ASCII.GetBytes("C;" + (e ? "1" : "0") + ";" + 
                rpm.ToString() + ";" + 
                t.ToString(App.FLOAT_FORMAT_2) + ";" + 
                d.ToString() + ";"+
                p.ToString());
        }

    }
}
