using LiteDB;

namespace TalmeLia.Data.Entities;

public class EngineLogSession : IEquatable<EngineLogSession>
{
    /// <summary>
    /// Unsaved sessions share Id 0, so they all compare equal until LiteDB assigns an id on insert.
    /// </summary>
    [BsonId]
    public long Id { get; set; }
    public DateTime CreatedAt { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as EngineLogSession);
    }

    public bool Equals(EngineLogSession? other)
    {
        return other is not null && Id == other.Id;
    }

    /// <summary>
    /// Changing Id after hashing strands the session in sets and dictionaries.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id);

    public string Name { get; set; } = string.Empty;
    public string DeviceModelType { get; set; } = string.Empty;
    public string DeviceSerial { get; set; } = string.Empty;
    public string DeviceFirmwareVersion { get; set; } = string.Empty;
    public string DeviceHardwareRevision { get; set; } = string.Empty;
    public string PowerValveType { get; set; } = string.Empty;
}
