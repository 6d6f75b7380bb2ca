using ConnectedDevice.NET.Communication.Protocol;
using System.Text;
namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_SparkAdvancePulses : ClientMessage {

        /// <summary>
        /// Bare advance pulse count within the V1 engine setup flow.
        /// </summary>
        public SetEngineConfiguration_SparkAdvancePulses(uint p) : base() {
            this.Data = Encoding.ASCII.GetBytes(p.ToString());
        }

    }
}
