/*
 * Powervalve settings, including the map the valve follows.
 */
using TalmeLia.Models.Maps;

namespace TalmeLia.Models.State
{
    public class PowerValveConfiguration
    {
        public bool Enabled { get; set; }
        public bool InvertedLogic { get; set; }
        public SparkDevice.PowerValveType Type { get; set; } = SparkDevice.PowerValveType.POWERVALVE_TYPE_SERVO;
        /// <summary>
        /// Null until a map is assigned, including right after DeviceState.Clear.
        /// </summary>
        public PowervalveMap ActiveMap { get; set; } = null!;
        public uint ActivationThreshold { get; set; } = 8000;
    }
}
