/*
 * Thermocouple settings: an on or off switch and a warning threshold.
 */
namespace TalmeLia.Models.State
{
    public class ThermocoupleSensorConfiguration
    {
        public bool Enabled { get; set; }
        public int WarningThreshold { get; set; }
    }
}
