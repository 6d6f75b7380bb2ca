/*
 * Water pump settings: the activation mode and the temperature and duty ranges used for PWM
 * control.
 */
namespace TalmeLia.Models.State
{
    public class WaterPumpConfiguration
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// The mode starts as the enum's default value.
        /// </summary>
        public SparkDevice.WaterPumpActivationMode ActivationMode { get; set; }

        // Minimum and maximum temperature
        public int PwmTemperatureMin { get; set; } = 30;
        public int PwmTemperatureMax { get; set; } = 70;

        // Minimum and maximum duty cycle
        public uint PwmDutyMin { get; set; } = 50;
        public uint PwmDutyMax { get; set; } = 100;
    }
}
