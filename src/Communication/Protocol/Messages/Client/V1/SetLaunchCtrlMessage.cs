using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetLaunchCtrlMessage : ClientMessage {

        /// <summary>
        /// Wire order is enabled flag, RPM, timing in two-decimal format, restore duration, then percent.
        /// </summary>
        public SetLaunchCtrlMessage(bool enabled, ushort rpm, float timing, uint restoreDuration, uint percent) : base() {
            this.Data = Encoding.ASCII.GetBytes("C;" + (enabled ? "1" : "0") + ";" + 
                rpm.ToString() + ";" + 
                timing.ToString(App.FLOAT_FORMAT_2) + ";" + 
                restoreDuration.ToString() + ";"+
                percent.ToString());
        }

    }
}
