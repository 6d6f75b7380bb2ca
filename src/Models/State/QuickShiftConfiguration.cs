/*
 * Quick shift settings. The cut-off delay and restore time start at their defined minimums.
 */
namespace TalmeLia.Models.State
{
    public class QuickShiftConfiguration
    {
        public bool Enabled { get; set; }
        public SparkDevice.QuickShiftSensorType SensorType { get; set; }
        public SparkDevice.QuickShiftMode Mode { get; set; }

        public uint PiezoSensitivity { get; set; } = 100;
        public uint CutOffDelay { get; set; } = Defines.QUICKSHIFT_CUTOFF_DELAY_MIN;
        /// <summary>
        /// This delay is a decimal, unlike the other timing settings, which are unsigned integers.
        /// </summary>
        public decimal TimingCtrlDelay { get; set; } = 20;
        public uint TimingCtrlRestoreTime { get; set; } = Defines.QUICKSHIFT_TIMINGCTRL_RESTORE_MIN;
    }
}
