/*
 * Builds one "W;"-prefixed pump command: pump number, enable flag and, for the water pump only,
 * activation mode and PWM limits.
 */
using ConnectedDevice.NET.Communication.Protocol;
using static TalmeLia.Models.SparkDevice;
using System.Text;


namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetFuelWaterPumpMessage : ClientMessage {

        public SetFuelWaterPumpMessage(PumpType type, bool enabled, WaterPumpActivationMode wpMode, int wpPwmTempMin, int wpPwmTempMax, uint wpPwmDutyMin, uint wpPwmDutyMax) : base() {
            // Fuel enabled gives "W;1;1" and ignores every water argument; water with mode value
            // 1, 40, 80, 20, 100 gives "W;2;1;1;40;80;20;100".
            switch (type) {
                case PumpType.PUMP_TYPE_FUEL:
                    Data = Encoding.ASCII.GetBytes("W;1;" + (enabled ? "1" : "0"));
                    break;
                case PumpType.PUMP_TYPE_WATER:
                    Data = Encoding.ASCII.GetBytes("W;2;" + 
                        (enabled ? "1" : "0") + ";" +
                        ((uint)wpMode).ToString() + ";" +
                        wpPwmTempMin.ToString() + ";" +
                        wpPwmTempMax.ToString() + ";" +
                        wpPwmDutyMin.ToString() + ";" +
                        wpPwmDutyMax.ToString()
                        );
                    break;
                // Any other PumpType leaves Data as the base constructor set it.
                default:
                    break;
            }
        }

    }
}
