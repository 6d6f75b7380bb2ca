/*
 * Settings for the engine temperature sensor, with default temperature and resistance bounds and
 * reference values. The input type depends only on Beta.
 */
namespace TalmeLia.Models.State
{
    public class EngineTemperatureSensorConfiguration
    {
        public bool Enabled { get; set; }
        public float Beta { get; set; }
        public int WarningThreshold { get; set; }
        public int TMin { get; set; } = -20;
        public int TMax { get; set; } = 120;
        public int RMin { get; set; } = 383;
        public int RMax { get; set; } = 87428;
        public int T0 { get; set; } = 25;
        public int R0 { get; set; } = 10_000;

        /// <summary>
        /// A Beta of zero selects the TR input type; any other value, negative included, selects
        /// BETA.
        /// </summary>
        public SparkDevice.NtcInputType InputType => Beta == 0 ? SparkDevice.NtcInputType.NTC_INPUT_TR : SparkDevice.NtcInputType.NTC_INPUT_BETA;
    }
}
