/*
 * Sends the spark advance pulse count as plain unsigned decimal text; V2 SetEngineConfiguration
 * carries it as its sixth field.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;
namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetEngineConfiguration_SparkAdvancePulses : ClientMessage {

        public SetEngineConfiguration_SparkAdvancePulses(uint sparkAdvancePulses) : base() {
            this.Data = Encoding.ASCII.GetBytes(sparkAdvancePulses.ToString());
        }

    }
}
