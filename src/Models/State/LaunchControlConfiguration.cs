/*
 * Launch control settings. The limit, timing, restore duration and percent each start at their
 * defined minimum.
 */
namespace TalmeLia.Models.State
{
    public class LaunchControlConfiguration
    {
        public bool Enabled { get; set; }
        public ushort RpmLimit { get; set; } = Defines.LAUNCHCTRL_RPM_MIN;
        public decimal Timing { get; set; } = Defines.LAUNCHCTRL_TIMING_MIN;
        public uint RestoreDuration { get; set; } = Defines.LAUNCHCTRL_RESTORE_MIN;
        public uint Percent { get; set; } = Defines.LAUNCHCTRL_PERCENT_MIN;
    }
}
