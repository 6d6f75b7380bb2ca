/*
 * LiteDB document describing one recorded engine log session and the device it came from. Id is
 * filled in on insert and matched by each row's SessionId. The device strings start empty, and
 * PowerValveType stays null unless it is set.
 */
using System;
using LiteDB;

namespace TalmeLia.Data.Entities;

public partial class EngineLogSession
{
    #region Constructors
    
    public EngineLogSession()
    {
    }
    
    #endregion
    
    #region Properties
    
    [BsonId]
    public long Id { get; set; }
    
    public string? Name { get; set; }
    
    public string DeviceSerial { get; set; } = string.Empty;
    
    public string DeviceModelType { get; set; } = string.Empty;
    
    public string DeviceFirmwareVersion { get; set; } = string.Empty;
    
    public string DeviceHardwareRevision { get; set; } = string.Empty;
    
    public string? PowerValveType { get; set; }

    public DateTime CreatedAt { get; set; }
    
    #endregion
}
