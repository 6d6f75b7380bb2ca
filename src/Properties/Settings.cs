using System.Text.Json;

namespace TalmeLia.Properties;

/// <summary>
/// User settings kept between runs, stored as a small JSON file in the application folder.
/// Loaded on the first access of <see cref="Default"/>.
/// </summary>
public class Settings
{
    private static readonly string SETTINGS_FILE = Path.Combine(App.APPLICATION_FOLDER, "settings.json");

    private static Settings? _default;

    public static Settings Default => _default ??= Load();

    public DateTime LastAppUpdateCheck { get; set; }

    public bool LastAppUpdateResult_IsNewVersion { get; set; }

    public long LastDataloggerLogId { get; set; }

    public string LastDataloggerSelectedFields { get; set; } = "";

    public long LastOpenedLocalTimingMapId { get; set; }

    public long LastOpenedLocalPowervalveMapId { get; set; }

    private static Settings Load()
    {
        try {
            if (File.Exists(SETTINGS_FILE)) return JsonSerializer.Deserialize<Settings>(File.ReadAllText(SETTINGS_FILE)) ?? new Settings();
        } catch (Exception) {
            // A broken file is replaced at the next Save().
        }
        return new Settings();
    }

    public void Save()
    {
        Directory.CreateDirectory(App.APPLICATION_FOLDER);
        File.WriteAllText(SETTINGS_FILE, JsonSerializer.Serialize(this));
    }
}
