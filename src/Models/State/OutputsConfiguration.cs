/*
 * Output switches; the shift light threshold starts at its defined minimum.
 */
namespace TalmeLia.Models.State
{
    public class OutputsConfiguration
    {
        public bool ShiftLightEnabled { get; set; }
        public uint ShiftLightThreshold { get; set; } = Defines.SHIFTLIGHT_RPM_MIN;
        public bool KnockEnabled { get; set; }
        public bool TachOutEnabled { get; set; }
    }
}
