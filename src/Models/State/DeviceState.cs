/*
 * Keeps the app's picture of one connected device: engine and monitor states, log record and
 * download progress, counters, sensor readings, every feature configuration, and the stored maps
 * in thread-safe dictionaries keyed by map id. CurrentMapIds picks which stored map is active for
 * each map type. Clear, run by the constructor, resets everything: it leaves map 0 of each type
 * stored and active, and leaves no configuration. Until CurrentConfiguration is set,
 * HasValidConfiguration is false.
 */
using TalmeLia.Models.State;

using System;
using TalmeLia.Models.Maps;
using System.Collections.Generic;

using System.Collections.Concurrent;
using TalmeLia.Communication.Protocol.Messages.Server.V1;

namespace TalmeLia.Models.State
{
    public class DeviceState
    {
        public EngineState CurrentEngineState { get; set; }
        public DatamonitorState CurrentDatamonitorState { get; set; }

        /// <summary>
        /// The setter always writes here; the getter returns it while IsTimingBased is true.
        /// </summary>
        private decimal _staticTimingAngle;
        public decimal StaticTimingAngle
        {
            get
            {
                if (IsTimingBased())
                {
                    return _staticTimingAngle;
                }
                // otherwise trigger-base .. making a fake reponse based on what an elreTo unit would report in the timingmap
                var cfg = CurrentConfiguration as ElreToConfiguration;
               // Integer math on the configuration's pulse counts. For example, 24+2 pulses gives
               // 360/26 = 13, and TDC 6 minus advance 2 gives 4, so the result is 52. The
               // configuration must be an ElreToConfiguration, or this throws.
               return  360 / (cfg!.Pulses + cfg.MissingPulses) * (cfg.TdcPulses - cfg.SparkAdvancePulses);
            }
            set => _staticTimingAngle = value;
        }
        public BatteryState CurrentBatteryState { get; set; }

        /// <summary>
        /// Each store is keyed by map id and starts, after Clear, with only id 0.
        /// </summary>
        public ConcurrentDictionary<uint, DeviceTimingMap> StoredTimingMaps { get; set; } = new();
        public ConcurrentDictionary<uint, DeviceInjectorMap> StoredInjectorMaps { get; set; } = new();
        public ConcurrentDictionary<uint, DevicePowervalveMap> StoredPowervalveMaps { get; set; } = new();
        /// <summary>
        /// Gives the active map id for each map type; GetCurrentMap looks up the map through it.
        /// </summary>
        public ConcurrentDictionary<MapType, uint> CurrentMapIds { get; set; } = new();

        /// <summary>
        /// Returns null when the type has no active id or the id is missing from its store. A map
        /// type other than the three listed throws NotImplementedException, which is not caught.
        /// </summary>
        public IDeviceMap? GetCurrentMap(MapType t)
        {
            try
            {
                return t switch
                {
                    MapType.MAP_TIMING => StoredTimingMaps[CurrentMapIds[MapType.MAP_TIMING]],
                    MapType.MAP_INJECTOR => StoredInjectorMaps[CurrentMapIds[MapType.MAP_INJECTOR]],
                    MapType.MAP_POWERVALVE => StoredPowervalveMaps[CurrentMapIds[MapType.MAP_POWERVALVE]],
                    _ => throw new NotImplementedException(),
                };
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public LogRecordState CurrentLogRecordState { get; set; }
        /// <summary>
        /// While a run is going, this adds the time since the last state update to the stored run
        /// length. For example, 90 s recorded 5 s ago gives 95 s. When no run is going, the result
        /// is zero.
        /// </summary>
        public TimeSpan CurrentLogDuration
        {
            get
            {
                if (CurrentLogRecordState.IsRunning)
                {
                    return TimeSpan.FromMilliseconds(CurrentLogRecordState.LatestRunDuration.TotalMilliseconds
                        + (DateTime.Now - CurrentLogRecordState.StateUpdateTime).TotalMilliseconds);
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        public LogDownloadState CurrentLogDownloadState { get; set; }
        public LogDownloadState CurrentSystemLogDownloadState { get; set; }
        public string SystemLog { get; set; } = string.Empty;
        /// <summary>
        /// A stack, so items come out in the reverse of the order they were pushed.
        /// </summary>
        public ConcurrentStack<LogDownloadMessage_Data> TempLogDownloadItems { get; set; } = new();
        public int TempLogDownloadFormat {  get; set; }
        public CountersStatistics CurrentCounters { get; set; }
        public SensorsStatistics CurrentSensors { get; set; }

        public int LedRpmTestThreshold { get; set; }
        public SignalRpmTestState SignalRpmTestState { get; set; }
        public int SignalRpmTestThreshold { get; set; }
        public bool SensorBoxConnected { get; set; }
        public RevLimiterState RevLimiterState { get; set; }

        /// <summary>
        /// This is a field, not a property, and Clear sets it to null.
        /// </summary>
        public BaseSparkConfiguration CurrentConfiguration;
        public QuickShiftConfiguration QuickShift { get; set; }
        public LaunchControlConfiguration LaunchCtrl { get; set; }
        public MapSwitchConfiguration MapSwitch { get; set; }
        public MapJumpConfiguration MapJump { get; set; }
        public PowerValveConfiguration PowerValve { get; set; }
        public PowerJetConfiguration PowerJet { get; set; }
        public OutputsConfiguration Outputs { get; set; }
        public SparkDevice.PumpType PumpType { get; set; }
        public FuelPumpConfiguration FuelPump { get; set; }
        public WaterPumpConfiguration WaterPump { get; set; }
        public SparkDevice.MultiPurposePinFunctionType CurrentMultiPurposePinFunctionType;
        public AirPressureSensorConfiguration AirPressureSensor { get; set; }
        public EngineTemperatureSensorConfiguration EngineTemperatureSensor { get; set; }
        public KnockSensorConfiguration KnockSensor { get; set; }
        public ThermocoupleSensorConfiguration ThermocoupleSensor { get; set; }
        public LambdaSensorConfiguration LambdaSensor { get; set; }
        public PartnerFeatures CurrentPartnerFeatures;
        public bool IsSelfTestRunning { get; set; }

        public DeviceState()
        {
            Clear();
        }

        /// <summary>
        /// Dictionaries and configuration objects are replaced with new instances rather than
        /// emptied, so anyone holding an old reference keeps its contents.
        /// </summary>
        public void Clear()
        {
            CurrentEngineState = EngineState.OFF;
            CurrentDatamonitorState = DatamonitorState.OFF;
            // This goes through the property setter, so it sets the stored angle.
            StaticTimingAngle = App.TIMINGMAP_TIMING_EDIT_MAX;
            CurrentBatteryState = BatteryState.OK;

            StoredTimingMaps = new();
            // Map 0 of each type is stored and made active below, so GetCurrentMap returns these
            // defaults after a reset.
            StoredTimingMaps.TryAdd(0, DeviceTimingMap.GetFixedTimingMap(0));
            StoredInjectorMaps = new();
            StoredInjectorMaps.TryAdd(0, DeviceInjectorMap.GetDefaultMap());
            StoredPowervalveMaps = new();
            StoredPowervalveMaps.TryAdd(0, PowervalveMap.GetDefaultMap());
            CurrentMapIds = new();
            CurrentMapIds.TryAdd(MapType.MAP_TIMING, 0);
            CurrentMapIds.TryAdd(MapType.MAP_INJECTOR, 0);
            CurrentMapIds.TryAdd(MapType.MAP_POWERVALVE, 0);

            CurrentLogRecordState = new();

            CurrentLogDownloadState = LogDownloadState.STOPPED;
            CurrentSystemLogDownloadState = LogDownloadState.STOPPED;
            TempLogDownloadItems = new();
            TempLogDownloadFormat = 0;

            CurrentCounters = new();
            CurrentSensors = new();

            // Leaves HasValidConfiguration false until a configuration is assigned.
            CurrentConfiguration = null!;
            RevLimiterState = RevLimiterState.IDLE;

            QuickShift = new();
            LaunchCtrl = new();
            MapSwitch = new();
            MapJump = new();
            PowerValve = new();
            PowerJet = new();
            Outputs = new();
            PumpType = SparkDevice.PumpType.PUMP_TYPE_WATER;
            FuelPump = new();
            WaterPump = new();
            AirPressureSensor = new();
            EngineTemperatureSensor = new();
            KnockSensor = new();
            ThermocoupleSensor = new();
            LambdaSensor = new();
            CurrentMultiPurposePinFunctionType = SparkDevice.MultiPurposePinFunctionType.MULTIPRP_FUNC_QUICKSHIFT_D;

            IsSelfTestRunning = false;

            // Partner features start marked as not valid.
            CurrentPartnerFeatures = new PartnerFeatures() { Valid = false };
        }

        /// <summary>
        /// False until a configuration is present and, for an ElreToConfiguration, its Ignition
        /// section has been loaded.
        /// </summary>
        public bool HasValidConfiguration()
        {
            if (CurrentConfiguration == null)
            {
                return false;
            }

            if (CurrentConfiguration is ElreToConfiguration elreToCfg)
            {
                // if declared as elreTo, has the config been loaded?
                return elreToCfg.Ignition != null;
            }

            return true;
        }

        /// <summary>
        /// The result does not depend on the configuration, so StaticTimingAngle returns the stored
        /// value and HasValidTimingValue reduces to the angle being non-zero.
        /// </summary>
        public bool IsTimingBased()
        {
            var cfg = CurrentConfiguration;
            return true;    // for now, Spark components are always timing based
        }

        public bool HasValidTimingValue()
        {
            if (!IsTimingBased())
            {
                return true;
            }

            // An angle of exactly zero counts as no timing value.
            return StaticTimingAngle != 0;
        }
    }
}
