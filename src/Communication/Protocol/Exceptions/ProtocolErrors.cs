using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Exceptions
{
    /// <summary>
    /// The device refused a value outside its limits. Either bound may be null when the device
    /// reports only the other one.
    /// </summary>
    public class ArgumentOutOfRangeLimitException : Exception
    {
        public object ExpectedMin { get; }
        public object ExpectedMax { get; }

        public ArgumentOutOfRangeLimitException(object min, object max) : base("Value out of range (" + min + " - " + max + ")")
        {
            ExpectedMin = min;
            ExpectedMax = max;
        }
    }

    /// <summary>
    /// The device reported an error while reading, writing or activating a map.
    /// </summary>
    public class MapErrorException : Exception
    {
        public MapErrorException() : base("Map error") { }
    }

    public class WrongPinException : Exception
    {
        public WrongPinException() : base("Wrong PIN") { }
    }

    /// <summary>
    /// The device refused to reboot for a firmware update.
    /// </summary>
    public class OtaUpgradeException : Exception
    {
        public SparkDevice.OtaRebootErrorType ErrorType { get; }

        public OtaUpgradeException(SparkDevice.OtaRebootErrorType errorType) : base("OTA upgrade error: " + errorType)
        {
            ErrorType = errorType;
        }
    }
}
