/*
 * Parses pump settings from seven fields in a fixed order, or takes the same seven values
 * directly. Both pump flags are true for any text other than "0". The activation mode is picked
 * from field 2, and fields 3 to 6 give the PWM temperature and duty bounds.
 */
using ConnectedDevice.NET.Communication.Protocol;

using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class FuelWaterPumpConfigurationMessage : ServerMessage {
        public FuelWaterPumpConfigurationMessage(string[] p) {
            FuelPumpEnabled = p[0] != "0";
            WaterPumpEnabled = p[1] != "0";
            // Only "0" and "1" are recognized; any other text, such as "2", leaves
            // WaterPumpActivation at the enum's default value instead of throwing.
            if (p[2] == "0") {
                WaterPumpActivation = WaterPumpActivationMode.WATERPUMP_ACTIVATION_ALWAYSON;
            } else if (p[2] == "1") {
                WaterPumpActivation = WaterPumpActivationMode.WATERPUMP_ACTIVATION_PWM;
            }

            PwmTemperatureMin = int.Parse(p[3]);
            PwmTemperatureMax = int.Parse(p[4]);
            // Duty bounds are unsigned and temperatures are signed, so a negative temperature such
            // as "-10" parses while a negative duty throws.
            PwmDutyMin = uint.Parse(p[5]);
            PwmDutyMax = uint.Parse(p[6]);
        }
        public FuelWaterPumpConfigurationMessage(
            bool fuelPumpEnabled,
            bool waterPumpEnabled,
            WaterPumpActivationMode waterPumpActivation,
            int pwmTemperatureMin,
            int pwmTemperatureMax,
            uint pwmDutyMin,
            uint pwmDutyMax) {
            FuelPumpEnabled = fuelPumpEnabled;
            WaterPumpEnabled = waterPumpEnabled;
            WaterPumpActivation = waterPumpActivation;
            PwmTemperatureMin = pwmTemperatureMin;
            PwmTemperatureMax = pwmTemperatureMax;
            PwmDutyMin = pwmDutyMin;
            PwmDutyMax = pwmDutyMax;
        }

        public bool FuelPumpEnabled { get; }
        public bool WaterPumpEnabled { get; }
        public WaterPumpActivationMode WaterPumpActivation { get; }
        public int PwmTemperatureMin { get; }
        public int PwmTemperatureMax { get; }
        public uint PwmDutyMin { get; }
        public uint PwmDutyMax { get; }
    }
}
