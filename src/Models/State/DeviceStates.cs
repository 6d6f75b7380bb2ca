namespace TalmeLia.Models.State
{
    /// <summary>
    /// The device sends these as their numbers, so the order of each enum matters.
    /// </summary>
    public enum EngineState { OFF, ON }

    public enum DatamonitorState { OFF, ON }

    public enum BatteryState { OK, LOW, DEAD }

    public enum RevLimiterState { IDLE, ACTIVE }

    public enum LogDownloadState { STOPPED, RUNNING }

    public enum SignalRpmTestState { OFF, ON }

    /// <summary>
    /// The data logger's state as last reported by the unit.
    /// </summary>
    public class LogRecordState
    {
        public bool IsRunning { get; set; }
        public bool HasError { get; set; }
        public TimeSpan LatestRunDuration { get; set; }
        public uint LogsCount { get; set; }
        public DateTime StateUpdateTime { get; set; }
    }

    /// <summary>
    /// A value type: callers read it, change it and write it back whole.
    /// </summary>
    public struct CountersStatistics
    {
        public int SignalErrors { get; set; }
        public int TemperatureAlarms { get; set; }
        public int OutputTimeout { get; set; }
        public int StartupTimes { get; set; }
        public int MaxRpm { get; set; }
        public TimeSpan RunTime { get; set; }
    }

    /// <summary>
    /// One snapshot of the sensor readings.
    /// </summary>
    public class SensorsStatistics
    {
        public float BoardVin { get; set; }
        public float Tps { get; set; }
        public float DcCurrent { get; set; }
        public float Thermocouple { get; set; }
        public float AirTemperature { get; set; }
        public float AirPressure { get; set; }
        public uint Knocks { get; set; }
    }

    /// <summary>
    /// Features the unit's partner variant enables. Until the unit reports them Valid is false and
    /// the firmware-based defaults apply.
    /// </summary>
    public struct PartnerFeatures
    {
        public bool Valid { get; set; }
        public ushort PartnerId { get; set; }
        public ushort VariantId { get; set; }
        public bool EnableMode { get; set; }
        public bool EnableBle { get; set; }
        public bool EnableConfigWrite { get; set; }
        public uint TimingMapsCount { get; set; }
        public bool[] EnabledTimingMapsRead { get; set; }
        public bool[] EnabledTimingMapsWrite { get; set; }
        public bool EnableInjector { get; set; }
        public uint InjectorMapsCount { get; set; }
        public bool[] EnabledInjectorMapsRead { get; set; }
        public bool[] EnabledInjectorMapsWrite { get; set; }
        public bool EnablePowerjet { get; set; }
        public uint PowerjetMapsCount { get; set; }
        public bool[] EnabledPowerjetMapsRead { get; set; }
        public bool[] EnabledPowerjetMapsWrite { get; set; }
        public bool EnablePowervalve { get; set; }
        public uint PowervalveMapsCount { get; set; }
        public bool[] EnabledPowervalveMapsRead { get; set; }
        public bool[] EnabledPowervalveMapsWrite { get; set; }
        public bool EnableMultiPurposePin { get; set; }
        public bool EnableQuickShift { get; set; }
        public bool EnableMapSwitch { get; set; }
        public bool EnableMapJump { get; set; }
        public bool EnableLogger { get; set; }
        public bool EnableRuntimeReset { get; set; }
        public int PowerValveMaxAperturePercent { get; set; }
        public SparkDevice.MultiPurposePinFunctionType MultiPurposePinDefaultType { get; set; }
    }
}
