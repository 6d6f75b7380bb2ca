/*
 * Desktop implementation of IPlatformSpecifics. On Linux, startup reads /proc/self/status and
 * /etc/group and stops the app if the process cannot open serial devices. The other members supply
 * the assembly version, a serial-port discoverer and the local database path.
 */
using System.Reflection;

namespace TalmeLia;

public class DesktopPlatformSpecifics : IPlatformSpecifics
{
    /// <summary>
    /// Group that may open the serial devices on Linux.
    /// </summary>
    public const string LINUX_SERIAL_GROUP = "dialout";

    public void CheckStartupRequirements()
    {
        // Other operating systems skip the check entirely.
        if (OperatingSystem.IsLinux() && !CanOpenSerialPorts(File.ReadAllText("/proc/self/status"), File.ReadAllLines("/etc/group")))
        {
            throw new UserNotInLinuxGroupException();
        }
    }

    /// <summary>
    /// True for root and for a user whose groups include the serial group.
    /// </summary>
    public static bool CanOpenSerialPorts(string procStatus, string[] etcGroup)
    {
        // Returns what follows "Name:" on the first status line with that name, tab included, or
        // "" if no such line exists. For example, "Uid:\t1000\t1000..." yields "\t1000\t1000...".
        string Field(string name) => procStatus.Split('\n').FirstOrDefault(l => l.StartsWith(name + ":"))?.Substring(name.Length + 1) ?? "";

        // The first entry of the Uid line is the real UID, and 0 means root.
        if (Field("Uid").Split('\t', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() == "0")
        {
            return true;
        }

        // Takes the GID, the third field, from the first /etc/group line named dialout, so
        // "dialout:x:20:" gives "20". If no such line exists the result is null, and only root
        // passes.
        string serialGroup = etcGroup.Select(l => l.Split(':')).FirstOrDefault(g => g.Length > 2 && g[0] == LINUX_SERIAL_GROUP)?[2];
        // Supplementary groups are joined with the Gid line, so membership through either the
        // primary or a supplementary group counts. The match compares numeric GID strings.
        var userGroups = (Field("Groups") + " " + Field("Gid")).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        return serialGroup != null && userGroups.Contains(serialGroup);
    }

    public string GetAppVersionString()
    {
        Version v = Assembly.GetExecutingAssembly().GetName().Version;
        return $"{v.Major}.{v.Minor}.{v.Build}";
    }

    public uint GetAppVersionBuild()
    {
        return Utils.VersionToUInt32(Assembly.GetExecutingAssembly().GetName().Version);
    }

    public USBDeviceDiscoverBase GetUSBDeviceDiscoverer()
    {
        return new DesktopUSBDeviceDiscoverer();
    }

    public void SetScreenAlwaysOn(bool enabled)
    {
        // A desktop screen is not turned off by the app.
    }

    public string GetLocalStoragePath()
    {
        // The folder is created first so the database file can be opened there; the call does
        // nothing if the folder already exists.
        Directory.CreateDirectory(App.APPLICATION_FOLDER);
        return Path.Combine(App.APPLICATION_FOLDER, "local.db");
    }
}
