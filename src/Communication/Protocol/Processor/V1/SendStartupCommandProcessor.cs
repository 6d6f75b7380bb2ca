/*
 * Reads the device's startup data. A startup message is sent, and the device answers with a series
 * of messages. These fill in identity, license, configuration, map ids and feature settings on the
 * device object and its state, with each reply type written to its own part of the state. The
 * command completes when the reply that IsLastStartupMessageType treats as final for this model
 * and firmware arrives. A timeout before any reply resends the startup message once, and a pin
 * request stops later timeouts from ending the command.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V2;
using TalmeLia.Licensing;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using System.Collections.Concurrent;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SendStartupCommandProcessor : CommandProcessor<CommandResultData>
    {
        /// <summary>
        /// Set by any incoming message and also by the first timeout, so the startup message is
        /// resent at most once per run.
        /// </summary>
        private bool replied = false;
        /// <summary>
        /// Set when the device asks for a pin. While it is true, timeouts after the resend are
        /// ignored instead of ending the command.
        /// </summary>
        private bool waitingForPin = false;


        protected override void Process()
        {
            // Both flags are reset so a reused processor starts with a fresh resend allowance.
            this.replied = false;
            this.waitingForPin = false;

            ClientApi.Send(new StartupMessage());
        }

        protected override void OnTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            // On the first timeout with no reply, the flag is set so this branch cannot run again,
            // the startup message is resent and the timer restarts.
            if(replied == false)
            {
                this.replied = true;

                ClientApi.Send(new StartupMessage());
                StartTimeoutTimer();

                return;
            }
            else
            {
                // Later timeouts reach the base handling only when no pin request has been seen.
                if (waitingForPin == false)
                    base.OnTimeout(sender, e);
            }
        }

        protected override void OnMessageReceived(SparkDevice device, ServerMessage m)
        {
            TalmeLia.Models.State.DeviceState state = device.State;
            // Any message counts as a reply, which disables the resend in OnTimeout.
            this.replied = true;

            if (m is PinLockMessage_PinRequest)
                waitingForPin = true;
            else if (m is MainMenuMessage mm)
            {
                // ModelType and FirmwareVersion set here are read by IsLastStartupMessageType on
                // every later message. Until this reply arrives, those checks use whatever values
                // the device object held before.
                device.FirmwareVersion = mm.FirmwareVersion;
                device.HardwareRevision = mm.HardwareRevision;
                device.Serial = mm.Serial;
                device.ModelType = mm.ModelType;
                device.License = SparkLicense.FromCode(mm.LicenseCode);

                state.CurrentMultiPurposePinFunctionType = mm.MultiPurposePinFunctionType;

                // Each listed ElreTo model gets a fresh configuration object here, which the map
                // base info reply fills in later. Other models keep their current configuration.
                if (device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_LEGACY
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_IGNITION
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_ECU
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_H
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_H_ECU
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_L
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_L_ECU
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_B
                    || device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU)
                    state.CurrentConfiguration = new ElreToConfiguration("elreTo");
            }
            else if (m is FeaturesMessage fm)
                state.CurrentPartnerFeatures = fm.Features;
            else if (m is ShowMapMessage_BaseInfo stm)
            {
                uint mapId = stm.TimingMapId;

                // An unknown map id gets a placeholder map sized by the device's timing point
                // count and flagged for refresh; a known id keeps its stored map. TryAdd does not
                // replace an entry that was added in between.
                if(!state.StoredTimingMaps.ContainsKey(mapId))
                {
                    DeviceTimingMap map = new DeviceTimingMap(mapId, device.GetMapPointsCount(MapType.MAP_TIMING), stm.BaseTimingValue);
                    map.RequestRefresh = true;

                    state.StoredTimingMaps.TryAdd(mapId, map);
                }

                // The current id is set whether or not the map was new.
                state.CurrentMapIds[MapType.MAP_TIMING] = mapId;
                state.StaticTimingAngle = stm.BaseTimingValue;

                // Stator and ignition settings arrive with the timing base info. They are copied
                // only when the main menu reply has created an ElreTo configuration.
                if (state.CurrentConfiguration is ElreToConfiguration config)
                {
                    config.Ignition = stm.Ignition;
                    config.WorkingMode = stm.StatorStrokes;
                    config.Pulses = stm.StatorPulses;
                    config.MissingPulses = stm.StatorMissingPulses;
                    config.TdcPulses = stm.StatorTdcPulses;
                    config.SparkAdvancePulses = stm.StatorSparkAdvancePulses;
                    config.PickupThreshold = stm.PickupThreshold;
                    config.StartupRevolutions = stm.StartupRevolutions;
                    config.IgnitionDelay = stm.IgnitionDelay;
                    config.IgnitionCoildWd = stm.IgnitionCoildWd;
                }
            }
            else if (m is RevLimiterStateOffMessage)
            {
                // The cast yields null when the current timing map is missing or is not a
                // TimingMap, and then only the view model limiter changes. The off message writes
                // a limit of 0 to both.
                TimingMap tmap = state.GetCurrentMap(MapType.MAP_TIMING) as TalmeLia.Models.Maps.TimingMap;

                if(tmap != null)
                    tmap.RpmLimit = 0;

                App.ENGINE_VIEWMODEL.SetLimiter(0);
            }
            else if (m is RevLimiterStateOnMessage rlsom)
            {
                // Same as the off case, using the RPM reported by the device.
                TimingMap tmap = state.GetCurrentMap(MapType.MAP_TIMING) as TalmeLia.Models.Maps.TimingMap;

                if (tmap != null)
                    tmap.RpmLimit = rlsom.RPM;

                App.ENGINE_VIEWMODEL.SetLimiter(rlsom.RPM);
            } 
            else if (m is DatamonitorInfoEngineStateMessage diesm)
            {
                state.CurrentEngineState = diesm.State;
            }
            else if (m is LogRecordStateMessage lrsm)
                state.CurrentLogRecordState = lrsm.State;
            else if (m is MapSwitchStateMessage mssm)
            {
                state.MapSwitch.Enabled = mssm.Enabled;
                state.MapSwitch.FirstMapId = mssm.FirstMapId;
                state.MapSwitch.SecondMapId = mssm.SecondMapId;
                state.MapSwitch.SwitchType = mssm.SwType;
            }
            else if (m is LaunchControlConfigurationMessage lcm)
            {
                state.LaunchCtrl.Enabled = lcm.Enabled;
                state.LaunchCtrl.RpmLimit = lcm.RpmLimit;
                state.LaunchCtrl.Timing = lcm.Timing;
                state.LaunchCtrl.RestoreDuration = lcm.RestoreDuration;
                state.LaunchCtrl.Percent = lcm.Percent;
            }
            else if (m is QuickShiftStateOffMessage)
            {
                state.QuickShift.Enabled = false;
            }
            else if (m is QuickShiftStateOnMessage qsom)
            {
                state.QuickShift.SensorType = qsom.SensorType;
                state.QuickShift.Enabled = true;

                state.QuickShift.Mode = qsom.Mode;
                state.QuickShift.CutOffDelay = qsom.CutOffDelay;
                state.QuickShift.TimingCtrlDelay = qsom.TimingCtrlDelay; 
                state.QuickShift.TimingCtrlRestoreTime = qsom.TimingCtrlRestoreTime;
                state.QuickShift.PiezoSensitivity = qsom.PiezoSensitivity;
            }
            else if (m is SignalRpmTestStateOffMessage)
            {
                state.SignalRpmTestState = SignalRpmTestState.OFF;
            }
            else if (m is SignalRpmTestStateOnMessage srso)
            {
                state.SignalRpmTestState = SignalRpmTestState.ON;
                state.SignalRpmTestThreshold = srso.RPM;
            }
            else if (m is PowerValveStatusMessage pv)
            {
                state.PowerValve.Type = pv.Type;

                // Same placeholder rule as for timing maps, sized by the powervalve point count.
                if(!state.StoredPowervalveMaps.ContainsKey(pv.MapId))
                {
                    DevicePowervalveMap map = new DevicePowervalveMap(pv.MapId, device.GetMapPointsCount(MapType.MAP_POWERVALVE));
                    map.RequestRefresh = true;

                    state.StoredPowervalveMaps.TryAdd(pv.MapId, map);
                }

                state.CurrentMapIds[MapType.MAP_POWERVALVE] = pv.MapId;

                state.PowerValve.ActivationThreshold = pv.ActivationThreshold;
                state.PowerValve.Enabled = pv.Enabled;
                state.PowerValve.InvertedLogic = pv.InvertedLogic;
            }
            else if (m is InjectorStatusMessage injm)
            {
                // Same placeholder rule for injector maps, sized by the injector point count.
                if(!state.StoredInjectorMaps.ContainsKey(injm.MapId))
                {
                    DeviceInjectorMap map = new DeviceInjectorMap(injm.MapId, device.GetMapPointsCount(MapType.MAP_INJECTOR));
                    map.RequestRefresh = true;

                    state.StoredInjectorMaps.TryAdd(injm.MapId, map);
                }

                state.CurrentMapIds[MapType.MAP_INJECTOR] = injm.MapId;
                
            }
            else if (m is PowerJetStatusMessage pj)
            {
                state.PowerJet.ActivationMode = pj.Mode;
                // Threshold and TPS are stored as two-element arrays: start then stop, and min
                // then max.
                state.PowerJet.ActivationThreshold = [pj.ActivationThresholdStart, pj.ActivationThresholdStop];
                state.PowerJet.ActivationTps = [pj.ActivationTpsMin, pj.ActivationTpsMax];
                state.PowerJet.ActivationFrequency = pj.ActivationFrequency;
                state.PowerJet.Enabled = pj.Enabled;
            }
            else if (m is SensorsConfigurationMessage sc)
            {
                state.AirPressureSensor.Enabled = sc.AirPressureEnabled;
                state.AirPressureSensor.BarmVoltConversion = sc.AirConv;
                state.AirPressureSensor.ScaleMin = sc.AirScaleMin;
                state.AirPressureSensor.ScaleMax = sc.AirScaleMax;
                state.AirPressureSensor.Offset = sc.AirOffset;

                state.KnockSensor.Enabled = sc.KnockEnabled;
                state.KnockSensor.Sensitivity = sc.KnockSensitivity;
                state.KnockSensor.TimeWindow = sc.KnockWindow;

                state.EngineTemperatureSensor.Enabled = sc.TempEnabled;
                state.EngineTemperatureSensor.TMin = sc.TMin;
                state.EngineTemperatureSensor.TMax = sc.TMax;
                state.EngineTemperatureSensor.RMin = sc.RMin;
                state.EngineTemperatureSensor.RMax = sc.RMax;

                state.EngineTemperatureSensor.Beta = sc.Beta;
                state.EngineTemperatureSensor.T0 = sc.T0;
                state.EngineTemperatureSensor.R0 = sc.R0;

                state.EngineTemperatureSensor.WarningThreshold = sc.TempWarn;

                state.ThermocoupleSensor.Enabled = sc.ThermoEnabled;
                state.ThermocoupleSensor.WarningThreshold = sc.ThermoWarn;

                state.LambdaSensor.Enabled = sc.LambdaEnabled;
            }
            else if (m is OutputsConfigurationMessage oc)
            {
                state.Outputs.ShiftLightEnabled = oc.ShiftLightEnabled;
                state.Outputs.ShiftLightThreshold = oc.ShiftLightThreshold;
                state.Outputs.KnockEnabled = oc.KnockEnabled;
                state.Outputs.TachOutEnabled = oc.TachOutEnabled;
            }
            else if (m is FuelWaterPumpConfigurationMessage fwpc)
            {
                state.FuelPump.Enabled = fwpc.FuelPumpEnabled;
                state.WaterPump.Enabled = fwpc.WaterPumpEnabled;
                state.WaterPump.ActivationMode = fwpc.WaterPumpActivation;

                state.WaterPump.PwmTemperatureMin = fwpc.PwmTemperatureMin;
                state.WaterPump.PwmTemperatureMax = fwpc.PwmTemperatureMax;
                state.WaterPump.PwmDutyMin = fwpc.PwmDutyMin;
                state.WaterPump.PwmDutyMax = fwpc.PwmDutyMax;
            }

            // Checked after the message has been applied, so the final message's data is already
            // in the state when the command completes.
            if(IsLastStartupMessageType(device, m))
                SendResultAndComplete(null);

        }

        /// <summary>
        /// Picks the reply that ends startup by model and firmware. For an ElreTo ECU,
        /// FirmwareBuild 2999999 ends on PowerJetStatusMessage, 3002014 on
        /// SensorsConfigurationMessage, 3002015 on OutputsConfigurationMessage, and 3002016 or
        /// later on FuelWaterPumpConfigurationMessage.
        /// </summary>
        private bool IsLastStartupMessageType(SparkDevice d, ServerMessage m)
        {
            // TALMELIA_ONE at or above the version threshold ends on either signal RPM test
            // message. Below the threshold it falls to the final else and ends on
            // MapSwitchStateMessage.
            if (d.ModelType == SparkDevice.SparkModelType.TALMELIA_ONE && Utils.VersionToUInt32(d.FirmwareVersion) >= 28000000)
            {
                if (m is SignalRpmTestStateOffMessage || m is SignalRpmTestStateOnMessage)
                    return true;
            }
            else if (d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_LEGACY)
            {
                // For the legacy ElreTo, builds below 1003000 end on PowerValveStatusMessage and
                // later builds end on SensorBoxStatusMessage.
                if(d.FirmwareBuild < 1003000)
                {
                    if (m is PowerValveStatusMessage)
                        return true;
                }
                else
                {
                    if (m is SensorBoxStatusMessage)
                        return true;
                }
            }
            else if (d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_LEGACY
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_IGNITION
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_ECU
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_H
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_H_ECU
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_L
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_L_ECU
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_B
                || d.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU)
            {
                if (d.FirmwareBuild < 3000000)
                {
                    if (m is PowerJetStatusMessage)
                        return true;
                }
                else if(d.FirmwareBuild <= 3002014)
                {
                    if (m is SensorsConfigurationMessage)
                        return true;
                }
                else if(d.FirmwareBuild <= 3002015)
                {
                    if (m is OutputsConfigurationMessage)
                        return true;
                }
                else
                {
                    if (m is FuelWaterPumpConfigurationMessage)
                        return true;
                }
            }
            else
            {
                if (m is MapSwitchStateMessage)
                    return true;
            }

            // Any other message leaves startup running.
            return false;
        }
    }
}
