/*
 * Wraps the device log text for a report.
 */
namespace TalmeLia.Models.SystemLogReport
{
    public class DeviceLog
    {
        public DeviceLog(string log)
        {
            Contents = log;
        }

        public string Contents { get; private set; }
    }
}
