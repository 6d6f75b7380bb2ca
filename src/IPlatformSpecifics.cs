namespace TalmeLia;

/// <summary>
/// What differs between the platforms the app runs on; the running platform's implementation is
/// assigned to App.PLATFORM_SPECIFICS at start.
/// </summary>
public interface IPlatformSpecifics
{
    /// <summary>
    /// Throws when the platform keeps the app from reaching the unit (for example
    /// UserNotInLinuxGroupException).
    /// </summary>
    void CheckStartupRequirements();

    string GetAppVersionString();

    uint GetAppVersionBuild();

    /// <summary>
    /// A new discoverer on each call.
    /// </summary>
    USBDeviceDiscoverBase GetUSBDeviceDiscoverer();

    void SetScreenAlwaysOn(bool enabled);

    /// <summary>
    /// Path of the local database file.
    /// </summary>
    string GetLocalStoragePath();
}
