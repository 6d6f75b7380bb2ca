/*
 * Builds a problem report. The constructor fills in the date, the user's details, the app name and
 * version, and the platform. The device, diagnostics, self-test and log sections stay null until
 * their setters run, and calling a setter again replaces that section.
 */
using System;

namespace TalmeLia.Models.SystemLogReport
{
    public class SystemLogReport
    {
        /// <summary>
        /// A fixed version number for the report's layout, the same for every report.
        /// </summary>
        public static readonly int STRUCT_VERSION = 1;
        
        public DateTime ReportDate { get; private set; }

        public string UserName { get; private set; }
        public string UserComment { get; private set; }
        public string UserContact { get; private set; }

        public string ApplicationName { get; private set; }
        public string ApplicationVersion { get; private set; }

        public string Platform { get; private set; }

        public DeviceInfo? DeviceInfo { get; private set; }

        public DiagnosticsData? Diagnostics { get; private set; }

        public BistData? Bist { get; private set; }

        public DeviceLog? Log { get; private set; }

        public SystemLogReport(DateTime date, string name, string comment, string contact)
        {
            ReportDate = date;
            UserName = name;
            UserComment = comment;
            UserContact = contact;
            ApplicationName = "TalmeLia Ignition App";
            // This reads the version from the platform-specific helper.
            ApplicationVersion = App.PLATFORM_SPECIFICS.GetAppVersionString();
            // The platform text is the name of the operating-system enum value (Unix on Linux), not
            // a version string.
            Platform = Environment.OSVersion.Platform.ToString();
        }

        public void SetDeviceInfo(SparkDevice d)
        {
            DeviceInfo = new DeviceInfo(d);
        }

        public void SetDiagnosticsData(uint flashFails, uint flashRestores, uint lastSwitchOffRpm)
        {
            Diagnostics = new DiagnosticsData(flashFails, flashRestores, lastSwitchOffRpm);
        }

        /// <summary>
        /// This passes the three arrays straight to BistData, which needs results and datas to be
        /// at least as long as names.
        /// </summary>
        public void SetBistData(string[] names, string[] results, string[] datas)
        {
            Bist = new BistData(names, results, datas);
        }

        public void SetLog(string log)
        {
            Log = new DeviceLog(log);
        }
    }
}
