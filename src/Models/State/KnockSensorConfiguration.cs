/*
 * Knock sensor settings; the sensitivity defaults to 50.
 */
namespace TalmeLia.Models.State
{
    public class KnockSensorConfiguration
    {
        public bool Enabled { get; set; }
        public uint TimeWindow { get; set; }
        public uint Sensitivity { get; set; } = 50;
    }
}
