/*
 * Client messages for the V1 power-valve flow, each carrying ASCII text: the "p" opener, the valve
 * type as its enum integer, the activation threshold in decimal, and the enable flag as "1" or
 * "0".
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Opens the V1 power-valve flow; each value follows, bare, when the unit asks for it.
    /// </summary>
    public class SetPowerValve_Start : ClientMessage {
        public SetPowerValve_Start() : base() {
            Data = Encoding.ASCII.GetBytes("p");
        }
    }

    public class SetPowerValve_Type : ClientMessage {
        public SetPowerValve_Type(PowerValveType type) : base() {
            Data = Encoding.ASCII.GetBytes(((int)type).ToString());
        }
    }

    public class SetPowerValve_ActivationThreshold : ClientMessage {
        /// <summary>
        /// The threshold is sent unchecked; SetPowerValve_RpmThresholdRequest carries the Min and
        /// Max the unit accepts.
        /// </summary>
        public SetPowerValve_ActivationThreshold(uint threshold) : base() {
            Data = Encoding.ASCII.GetBytes(threshold.ToString());
        }
    }

    public class SetPowerValve_Enabled : ClientMessage {
        public SetPowerValve_Enabled(bool enabled) : base() {
            Data = Encoding.ASCII.GetBytes(enabled ? "1" : "0");
        }
    }
}
