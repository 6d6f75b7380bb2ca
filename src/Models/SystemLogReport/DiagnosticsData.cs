namespace TalmeLia.Models.SystemLogReport
{
    /// <summary>
    /// Diagnostic counters for a report. The constructor takes fails before restores, which is a
    /// different order from the property declarations below.
    /// </summary>
    public class DiagnosticsData
    {
        public DiagnosticsData(uint flashFails, uint flashRestores, uint lastSwitchOffRpm)
        {
            FlashFails = flashFails;
            FlashRestores = flashRestores;
            LastSwitchOffRpm = lastSwitchOffRpm;
        }
        public uint FlashRestores { get; private set; }
        public uint FlashFails { get; private set; }
        public uint LastSwitchOffRpm { get; private set; }
    }
}
