using TalmeLia.Models.State;
using LiteDB;

namespace TalmeLia.Data.Entities;

/// <summary>
/// One sampled row of an engine log session, linked to its session only by SessionId.
/// </summary>
public class EngineLogItem
{
    [BsonId]
    public long Id { get; set; }
    
    /// <summary>
    /// Engine log session ID.
    /// </summary>
    public long SessionId { get; set; }

    /// <summary>
    /// Item row ID, relative to current session.
    /// </summary>
    public long RelativeId { get; set; }

    /// <summary>
    /// Elapsed log data time in milliseconds.
    /// </summary>
    public long TimeOffsetMillisec { get; set; }
    
    /// <summary>
    /// Engine RPM.
    /// </summary>
    public int RPM { get; set; }
    
    /// <summary>
    /// Timing angle in degrees.
    /// </summary>
    public decimal TimingAngle { get; set; }
    
    /// <summary>
    /// Current used timing map unique ID.
    /// </summary>
    public int? CurrentMapId { get; set; }
    
    /// <summary>
    /// State of hard revlimiter.
    /// </summary>
    public RevLimiterState? RevLimiterState { get; set; }
    
    /// <summary>
    /// Value of soft revlimiter.
    /// </summary>
    public int? RevLimiterValue { get; set; }
    
    /// <summary>
    /// Computational input errors bitfield.
    /// </summary>
    public int InputErrors { get; set; }
    
    /// <summary>
    /// Computational output errors bitfield.
    /// </summary>
    public int OutputErrors { get; set; }

    public float? BoardVin { get; set; }
    
    public uint? SensorTps { get; set; }
    
    public uint? DcMotorPosition { get; set; }
    
    public uint? SensorThermocouple { get; set; }
    
    public uint? GearVolt { get; set; }
    
    public int? SensorEngineTemperature { get; set; }
    
    public float? SensorAirPressure { get; set; }
    
    public float? SensorLambda { get; set; }
    
    public uint? KnocksCount { get; set; }
}
