namespace TalmeLia.Models
{
    /// <summary>
    /// Base of a unit's configuration, known by its name.
    /// </summary>
    public abstract class BaseSparkConfiguration
    {
        public string Name { get; }

        protected BaseSparkConfiguration(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Parsed from the digit the device sends, so CDI is 0 and TCI 1.
    /// </summary>
    public enum IgnitionType
    {
        CDI = 0,
        TCI = 1
    }

    public enum Polarity
    {
        ZERO = 0,
        ONE = 1
    }

    /// <summary>
    /// A power-jet activation mode paired with its inverted counterpart.
    /// </summary>
    public struct PowerJetActivationModeStruct
    {
        public SparkDevice.PowerJetActivationMode BaseMode;
        public SparkDevice.PowerJetActivationMode InvertedMode;
    }
}
