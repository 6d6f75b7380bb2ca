/*
 * LiteDB document for a remembered device, keyed by Serial, so the store holds at most one entry
 * per serial. IsValid marks the entry chosen for automatic connection, and the timestamps are
 * filled in by the database layer rather than here.
 */
using System;
using TalmeLia.Models;
using LiteDB;

namespace TalmeLia.Data.Entities;

public class KnownDevice
{
    #region Properties

    [BsonId]
    public string Serial { get; set; } = string.Empty;

    public int InterfaceType { get; set; }
    
    public string Name { get; set; } = string.Empty;
    
    public string Address { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }
    
    public DateTime LastConnectedAt { get; set; }
    
    public DateTime LastFirmwareCheckAt { get; set; }
    
    public long LastFirmwareCheckBuild { get; set; }
    
    public bool LastFirmwareCheckResult_IsNewVersion { get; set; }

    /// <summary>
    /// Indicates whether this device should be connected for at application launch.
    /// </summary>
    public bool IsValid { get; set; }
        
    #endregion
    
    #region Constructors
    
    public KnownDevice()
    {
    }
    
    #endregion

    #region Methods

    /// <summary>
    /// Copies the identity fields and starts the entry as valid. CreatedAt and LastConnectedAt stay
    /// at their default values until the caller sets them.
    /// </summary>
    public static KnownDevice FromSparkDevice(SparkDevice source, int interfaceType)
    {
        var result = new KnownDevice()
        {
            InterfaceType = interfaceType,
            Serial = source.Serial,
            Name = source.DisplayName,
            Address = source.Address,
            IsValid = true
        };

        return result;
    }

    #endregion
}
