// Stand-in for Plugin.BLE (not served here): the one exception type the program tests for.
namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message) { }
    }
}
