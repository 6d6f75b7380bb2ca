/*
 * Client messages for the V1 power-jet flow, each carrying its payload as ASCII text: the "j"
 * opener, then one bare value per message. Enum values go out as their integer, numbers as plain
 * decimal digits, and the enable flag as "1" or "0". The server's range requests give the Min and
 * Max accepted for the RPM thresholds and TPS bounds.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Opens the V1 power-jet flow; each value follows, bare, when the unit asks for it.
    /// </summary>
    public class SetPowerJet_Start : ClientMessage {
        public SetPowerJet_Start() : base() {
            Data = Encoding.ASCII.GetBytes("j");
        }
    }

    public class SetPowerJet_ActivationMode : ClientMessage {
        public SetPowerJet_ActivationMode(PowerJetActivationMode mode) : base() {
            // (int)mode sends the enum's numeric value, so a mode of 2 goes out as the single byte
            // '2'. Renumbering PowerJetActivationMode changes what the unit receives.
            Data = Encoding.ASCII.GetBytes(((int)mode).ToString());
        }
    }

    public class SetPowerJet_ActivationThresholdStart : ClientMessage {
        public SetPowerJet_ActivationThresholdStart(uint rpm) : base() {
            // Plain decimal with no padding or sign, so 4500 goes out as the four bytes "4500".
            // Nothing here checks it against the Min and Max that
            // SetPowerJet_RpmThresholdStartRequest carries.
            Data = Encoding.ASCII.GetBytes(rpm.ToString());
        }
    }

    public class SetPowerJet_ActivationThresholdStop : ClientMessage {
        public SetPowerJet_ActivationThresholdStop(uint rpm) : base() {
            Data = Encoding.ASCII.GetBytes(rpm.ToString());
        }
    }

    public class SetPowerJet_TpsMin : ClientMessage {
        public SetPowerJet_TpsMin(uint tps) : base() {
            Data = Encoding.ASCII.GetBytes(tps.ToString());
        }
    }

    public class SetPowerJet_TpsMax : ClientMessage {
        public SetPowerJet_TpsMax(uint tps) : base() {
            Data = Encoding.ASCII.GetBytes(tps.ToString());
        }
    }

    public class SetPowerJet_Frequency : ClientMessage {
        public SetPowerJet_Frequency(uint frequency) : base() {
            Data = Encoding.ASCII.GetBytes(frequency.ToString());
        }
    }

    public class SetPowerJet_Enabled : ClientMessage {
        public SetPowerJet_Enabled(bool enabled) : base() {
            Data = Encoding.ASCII.GetBytes(enabled ? "1" : "0");
        }
    }
}
