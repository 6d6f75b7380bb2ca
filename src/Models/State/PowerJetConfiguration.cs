/*
 * Power jet settings. The threshold and TPS arrays default to two entries each.
 */
namespace TalmeLia.Models.State
{
    public class PowerJetConfiguration
    {
        public uint[] ActivationThreshold { get; set; } = [8000, 12000];
        public uint[] ActivationTps { get; set; } = [0, 5];
        public SparkDevice.PowerJetActivationMode ActivationMode { get; set; }
        /// <summary>
        /// Starts at the lowest frequency the editor allows.
        /// </summary>
        public uint ActivationFrequency { get; set; } = App.POWERJET_FREQUENCY_EDIT_MIN;
        public bool Enabled { get; set; }
    }
}
