namespace TalmeLia.Models.State
{
    /// <summary>
    /// Air-pressure sensor. The scale defaults run from 0.4 to 4.65, with a conversion factor of 1.
    /// </summary>
    public class AirPressureSensorConfiguration
    {
        public bool Enabled { get; set; }
        public float Offset { get; set; }
        public float BarmVoltConversion { get; set; } = 1;
        public float ScaleMin { get; set; } = 0.4f;
        public float ScaleMax { get; set; } = 4.65f;
    }
}
