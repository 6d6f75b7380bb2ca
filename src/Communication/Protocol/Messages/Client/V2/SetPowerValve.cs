/*
 * Sends "p;" with the valve type as an integer, the activation threshold, then enabled and
 * inverted as "1"/"0".
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2 {
    public class SetPowerValve : ClientMessage {
        public SetPowerValve(Models.SparkDevice.PowerValveType type, uint activationThreshold, bool enabled, bool inverted) : base() {
            // E.g. type value 1, threshold 8000, enabled and not inverted gives "p;1;8000;1;0".
            Data = Encoding.ASCII.GetBytes("p;" +
                ((int)type).ToString() + ";" +
                activationThreshold.ToString() + ";" +
                (enabled ? "1" : "0") +";" +
                (inverted ? "1" : "0")
                );
        }
    }
}
