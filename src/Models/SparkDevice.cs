/*
 * Models one connected unit and answers which features, map types, sensor inputs and value ranges
 * the application may offer for it. Identity comes from the constructors and the settable strings.
 * FirmwareVersion and HardwareRevision are turned, on every read, into the numbers FirmwareBuild
 * and HardwareBuild, which most capability methods compare against fixed thresholds. Each method
 * switches on ModelType; TALMELIA_ONE answers come from License, and some elreTo map counts come
 * from State.CurrentPartnerFeatures when those are marked Valid. Nothing is cached, so ModelType,
 * the version strings, License and State should be filled in before the capability methods are
 * asked, and every answer follows them as soon as they change.
 */
using System;
using System.Collections.Generic;
using TalmeLia.Models.State;
using ConnectedDevice.NET.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Licensing;
using System.ComponentModel;
using TalmeLia.Data.Entities;
using TalmeLia.l18n;

namespace TalmeLia.Models
{
    public class SparkDevice : RemoteDevice
    {
        /// <summary>
        /// Numeric values are explicit, so each member keeps its number if members are reordered or
        /// added. DEVELOPMENT is 0, the default of the enum, and has no Description attribute. Most
        /// methods below treat the nine elreTo members as one group. A number outside the declared
        /// members falls to each switch's default branch.
        /// </summary>
        public enum SparkModelType {
            DEVELOPMENT = 0,
            [Description("TalmeLia Basic")]
            TALMELIA_BASIC = 1,
            [Description("TalmeLia Plus")]
            TALMELIA_PLUS = 2,
            [Description("TalmeLia One")]
            TALMELIA_ONE = 3,
            [Description("elreTo")]
            TALMELIA_ELRETO_LEGACY = 4,
            [Description("elreTo Ignition Unit")]
            TALMELIA_ELRETO_IGNITION = 5,
            [Description("elreTo ECU")]
            TALMELIA_ELRETO_ECU = 6,
            [Description("elreTo H")]
            TALMELIA_ELRETO_H = 7,
            [Description("elreTo H ECU")]
            TALMELIA_ELRETO_H_ECU = 8,
            [Description("elreTo L")]
            TALMELIA_ELRETO_L = 9,
            [Description("elreTo L ECU")]
            TALMELIA_ELRETO_L_ECU = 10,
            [Description("elreTo B")]
            TALMELIA_ELRETO_B = 11,
            [Description("elreTo B ECU")]
            TALMELIA_ELRETO_B_ECU = 12
        };
        /// <summary>
        /// Values start at 1, so the enum's default value 0 is not a declared member.
        /// GetSupportedSwitchTypes decides which of the two are offered.
        /// </summary>
        public enum SwitchType {
            [Description("PushButton")]
            PUSHBUTTON = 1,
            [Description("TwoState")]
            TWOSTATE = 2
        }

        /// <summary>
        /// GetSupportedQuickShiftModes adds CUTOFF first and adds TIMING only from firmware build
        /// 3003000.
        /// </summary>
        public enum QuickShiftMode {
            [Description("CutOff")]
            QUICKSHIFT_MODE_CUTOFF = 0,
            [Description("TimingControl")]
            QUICKSHIFT_MODE_TIMING = 1
        }

        /// <summary>
        /// Offered through GetSupportedQuickShiftTypes: SWITCH whenever quick shift is supported,
        /// PIEZO only from firmware build 3003004.
        /// </summary>
        public enum QuickShiftSensorType {
            [Description("QuickShiftSwitch")]
            QUICKSHIFT_TYPE_SWITCH = 0,
            [Description("QuickShiftPiezo")]
            QUICKSHIFT_TYPE_PIEZO = 1
        }

        /// <summary>
        /// Values start at 1. GetPowerValveActivationType maps SERVO and DC to map-driven
        /// activation and SOLENOID to RPM-driven activation.
        /// </summary>
        public enum PowerValveType {
            [Description("Servo")]
            POWERVALVE_TYPE_SERVO = 1,
            [Description("DC")]
            POWERVALVE_TYPE_DC    = 2,
            [Description("Solenoid")]
            POWERVALVE_TYPE_SOLENOID = 3
        }

        /// <summary>
        /// Not chosen independently: GetPowerValveActivationType derives it from the valve type.
        /// </summary>
        public enum PowerValveActivationType {
            [Description("Map")]
            POWERVALVE_ACTIVATION_MAP = 0,
            [Description("RPM")]
            POWERVALVE_ACTIVATION_RPM = 1
        }

        /// <summary>
        /// Each base mode sits one value below its inverted partner.
        /// GetSupportedPowerJetActivationModes returns them as pairs: THRESHOLD with
        /// THRESHOLD_INVERTED, and PROGRESSIVE with PROGRESSIVE_INVERTED.
        /// </summary>
        public enum PowerJetActivationMode {
            [Description("Threshold")]
            THRESHOLD = 0,
            [Description("Threshold#inverted")]
            THRESHOLD_INVERTED = 1,
            [Description("Progressive")]
            PROGRESSIVE = 2,
            [Description("Progressive#inverted")]
            PROGRESSIVE_INVERTED = 3,
        }

        public enum PumpType {
            [Description("FuelPump")]
            PUMP_TYPE_FUEL = 0,
            [Description("WaterPump")]
            PUMP_TYPE_WATER = 1
        }

        public enum WaterPumpActivationMode {
            [Description("AlwaysOn")]
            WATERPUMP_ACTIVATION_ALWAYSON = 0,
            [Description("PWM")]
            WATERPUMP_ACTIVATION_PWM = 1
        }

        /// <summary>
        /// GetSupportedMultiPurposePinFunctionTypes only adds MULTIPRP_FUNC_QUICKSHIFT_D and
        /// MULTIPRP_FUNC_SWITCHOFF. The analog quick shift and launch control members are not
        /// offered by that method.
        /// </summary>
        public enum MultiPurposePinFunctionType {
            [Description("DigitalQuickShift")]
            MULTIPRP_FUNC_QUICKSHIFT_D = 0,
            [Description("AnalogQuickShift")]
            MULTIPRP_FUNC_QUICKSHIFT_A = 1,
            [Description("SwitchOff")]
            MULTIPRP_FUNC_SWITCHOFF = 2,
            [Description("LaunchControl")]
            MULTIPRP_FUNC_LAUNCHCTRL = 3,
        }

        public enum OtaRebootErrorType
        {
            UNSUPPORTED = 0,
            WRONG_USB_SOURCE = 1,
            BLE_BAUDSET_ERROR = 2
        }

        /// <summary>
        /// STANDARD is used by elreTo and development units, LEGACY by all other models.
        /// </summary>
        public enum ConfigurationType
        {
            LEGACY = 0,
            STANDARD = 1
        }

        /// <summary>
        /// Immutable pair of a bit value and its display text, built by
        /// GetSupportedLockedFunctions. Both properties are get-only and set once by the
        /// constructor.
        /// </summary>
        public class LockedFunction
        {
            public uint Index {  get; }
            public string Description { get; }
            public LockedFunction(uint id, string description)
            {
                Index = id;
                Description = description;
            }
        }

        /// <summary>
        /// GetSupportedNtcInputTypes always includes NTC_INPUT_TR and may add NTC_INPUT_BETA. That
        /// method never adds NTC_INPUT_VOLTAGE.
        /// </summary>
        public enum NtcInputType
        {
            [Description("TR")]
            NTC_INPUT_TR = 0,
            [Description("Beta")]
            NTC_INPUT_BETA = 1,
            [Description("Voltage")]
            NTC_INPUT_VOLTAGE = 2
        }
        
        /// <summary>
        /// Holds DEVELOPMENT until assigned, and several methods below grant DEVELOPMENT
        /// capabilities unconditionally. Assign it before querying any Supports or GetSupported
        /// method; every query reads the current value.
        /// </summary>
        public SparkModelType ModelType { get; set; }
        
        /// <summary>
        /// Built from a fixed switch rather than from the Description attributes, and the texts
        /// differ for several members. TALMELIA_ELRETO_IGNITION gives "elreTo Ignition" while its
        /// Description says "elreTo Ignition Unit", and the H, L and B variants get longer names
        /// here.
        /// </summary>
        public string ModelName
        {
            get
            {
                switch(ModelType)
                {
                    case SparkModelType.TALMELIA_BASIC:
                        return "TalmeLia Basic";
                    case SparkModelType.TALMELIA_PLUS:
                        return "TalmeLia Plus";
                    case SparkModelType.TALMELIA_ONE:
                        return "TalmeLia One";
                    case SparkModelType.TALMELIA_ELRETO_LEGACY:
                        return "elreTo";
                    case SparkModelType.TALMELIA_ELRETO_IGNITION:
                        return "elreTo Ignition";
                    case SparkModelType.TALMELIA_ELRETO_ECU:
                        return "elreTo ECU";
                    case SparkModelType.TALMELIA_ELRETO_H:
                        return "elreTo for Scooters";
                    case SparkModelType.TALMELIA_ELRETO_H_ECU:
                        return "elreTo for Scooters (ECU)";
                    case SparkModelType.TALMELIA_ELRETO_L:
                        return "elreTo for MX Bikes";
                    case SparkModelType.TALMELIA_ELRETO_L_ECU:
                        return "elreTo for MX Bikes (ECU)";
                    case SparkModelType.TALMELIA_ELRETO_B:
                        return "elreTo Stand-Alone";
                    case SparkModelType.TALMELIA_ELRETO_B_ECU:
                        return "elreTo Stand-Alone (ECU)";

                    case SparkModelType.DEVELOPMENT:
                        return "TalmeLia DEV";
                }
                // Reached only when ModelType holds a number outside the declared members, for
                // example a value cast from 13.
                return "TalmeLia Ignition Box";
            }
        }

        
        /// <summary>
        /// Expected as three dot-separated numbers. FirmwareBuild turns it into the single value
        /// that the thresholds below compare against.
        /// </summary>
        public string FirmwareVersion { get; set; } = string.Empty;
        /// <summary>
        /// Recomputed on every read and never stored. A result of 0 fails every "at least" firmware
        /// check in this class, and passes the "below" check in SupportsLedRpmTest.
        /// </summary>
        public uint FirmwareBuild {
            get {
                // Null or empty text gives 0 before any splitting.
                if(string.IsNullOrEmpty(FirmwareVersion))
                {
                    return 0;
                }
                var versions = FirmwareVersion.Split('.');
                if(versions.Length != 3)
                {
                    return 0;
                }
                // The TryParse results are ignored. A part that is not an unsigned number, such as
                // an empty part or "x", becomes 0 and is still passed to Utils.VersionToUInt32
                // with the other two parts.
                uint.TryParse(versions[0], out uint major);
                uint.TryParse(versions[1], out uint minor);
                uint.TryParse(versions[2], out uint build);
                return Utils.VersionToUInt32(major, minor, build);
            }
        }

        public string HardwareRevision { get; set; } = string.Empty;
        /// <summary>
        /// Parsed as one unsigned integer. Text such as "", "-1" or "12a" gives 0, which fails the
        /// hardware checks in SupportsPickupSensorThreshold, SupportsLaunchControl and
        /// SupportsOtaFirmwareUpgrade. It passes the "below 7" path in
        /// GetSupportedMultiPurposePinFunctionTypes.
        /// </summary>
        public uint HardwareBuild
        {
            get
            {
                if(uint.TryParse(HardwareRevision, out var hw))
                {
                    return hw;
                }
                return 0;
            }
        }

        public string Serial { get; set; } = string.Empty;
        public bool HasPinSet { get; set; }
        public uint LockedFunctionsMask { get; set; }
        /// <summary>
        /// Created fresh by the constructor and replaceable only from this class or a subclass.
        /// GetMapsCount and GetPowerValveMaxAperturePercent read State.CurrentPartnerFeatures and
        /// fall back to fixed values when those features are not marked Valid.
        /// </summary>
        public DeviceState State { get; protected set; }
        /// <summary>
        /// Consulted for TALMELIA_ONE by GetSupportedIgnitionTypes, SupportsMapSwitch,
        /// SupportsLogging, GetMapsCount, SupportsSignalRpmTest, SupportsQuickShift and
        /// HasValidLicense. Other models ignore it.
        /// </summary>
        public SparkLicense License { get; set; }

        /// <summary>
        /// Copies the address and display name from a device found elsewhere. The chained
        /// constructor runs first and sets DisplayName to the address, which this body then
        /// overwrites. ModelType and the firmware and hardware text stay at their defaults.
        /// </summary>
        public SparkDevice(RemoteDevice dev):this(dev.Address)
        {
            DisplayName = dev.DisplayName;
        }

        /// <summary>
        /// Every other constructor chains here, so each instance gets its own DeviceState and
        /// SparkLicense. FirmwareVersion, HardwareRevision and Serial start as empty strings, so
        /// FirmwareBuild and HardwareBuild read 0 until they are filled in.
        /// </summary>
        public SparkDevice(string address) : base(address)
        {
            DisplayName = address;
            State = new DeviceState();
            HasPinSet = false;
            License = new SparkLicense();
        }

        /// <summary>
        /// Restores a device from a KnownDevice record: the address through the chained
        /// constructor, then its Name and Serial. ModelType and the firmware and hardware text are
        /// not restored here.
        /// </summary>
        public SparkDevice(KnownDevice d) : this(d.Address) 
        {
            DisplayName = d.Name;
            this.Serial = d.Serial;
        }

        /// <summary>
        /// Diagnostic text only. Empty firmware or hardware strings show as nothing after their
        /// labels.
        /// </summary>
        override public string ToString()
        {
            return "SparkDevice: {" + Serial + " / " + Address + " } Name: " + DisplayName + ", Hw Revision: " + HardwareRevision  + ", Fw Version: " + FirmwareVersion;
        }

        /// <summary>
        /// Only TALMELIA_ONE can fail. It is valid when the licence's Error is null, and a null
        /// License also counts as valid because License?.Error is then null. Every other model
        /// returns true without looking at the licence.
        /// </summary>
        public bool HasValidLicense()
        {
            if (this.ModelType == SparkModelType.TALMELIA_ONE) {
                return License?.Error == null;
            }
            return true;
        }
        /// <summary>
        /// TALMELIA_ONE returns whatever License.SupportedIgnitionTypes holds. BASIC, DEVELOPMENT
        /// and all elreTo members get CDI only. PLUS and any undeclared value get CDI and TCI.
        /// </summary>
        public IgnitionType[] GetSupportedIgnitionTypes()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                    return [IgnitionType.CDI];
                case SparkModelType.TALMELIA_PLUS:
                    return [IgnitionType.CDI, IgnitionType.TCI];
                case SparkModelType.TALMELIA_ONE:
                    return License.SupportedIgnitionTypes;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                case SparkModelType.DEVELOPMENT:
                    return new IgnitionType[] { IgnitionType.CDI };
                default:
                    return [IgnitionType.CDI, IgnitionType.TCI];
            }
        }

        /// <summary>
        /// True only for PLUS and ONE; ONE gets it without consulting its licence.
        /// </summary>
        public bool SupportsPulseWidth()
        {
            if(ModelType == SparkModelType.TALMELIA_PLUS || ModelType == SparkModelType.TALMELIA_ONE) return true;
            return false;
        }

        /// <summary>
        /// TALMELIA_ONE needs a licence with more than one timing map, and DEVELOPMENT and every
        /// elreTo member always qualify. Other models ask GetMapsCount: PLUS gets 6 there and so
        /// true, while BASIC falls to that method's default of 1 and so false.
        /// </summary>
        public bool SupportsMapSwitch()
        {
            switch (ModelType) {
                case SparkModelType.TALMELIA_ONE:
                    return License.TimingMapsCount > 1;
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return true;
                default:
                    return GetMapsCount(MapType.MAP_TIMING) > 1;
            }
        }

        /// <summary>
        /// Decided by firmware alone for the nine elreTo members. An empty or unparsable
        /// FirmwareVersion gives build 0 and so false.
        /// </summary>
        public bool SupportsMapJump() {
            switch (ModelType) {
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // Map jump needs elreTo firmware 1005000 or later. It is never offered on
                    // development units.
                    return FirmwareBuild >= 1005000;
                default:
                    return false;
            }
        }

        /// <summary>
        /// DEVELOPMENT always logs and TALMELIA_ONE follows its licence. BASIC, PLUS, and the
        /// non-ECU elreTo variants other than the legacy one fall to false. SupportsLogRename
        /// builds on this result.
        /// </summary>
        public bool SupportsLogging()
        {
            switch (ModelType) {
                case SparkModelType.DEVELOPMENT:
                    return true;
                case SparkModelType.TALMELIA_ONE:
                    return License.SupportsLogging;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // Only the legacy elreTo model and the ECU variants can log, from firmware
                    // 3002014.
                    return FirmwareBuild >= 3002014;
                default:
                        return false;
            }
        }


        /// <summary>
        /// Returns how many maps of one kind the device holds. PLUS answers 6, and TALMELIA_ONE
        /// answers its licence's timing count, whatever mapType is asked. The elreTo group and
        /// DEVELOPMENT use the counts reported in State.CurrentPartnerFeatures when those are
        /// Valid. Otherwise timing is 4 from firmware 2006000 and 6 before it, powervalve is 2 from
        /// 2006000 and 1 before it, and injector, powerjet or any other type gives 1. BASIC and
        /// undeclared values always give 1.
        /// </summary>
        public uint GetMapsCount(MapType mapType)
        {
            switch(ModelType)
            {
                case SparkModelType.TALMELIA_PLUS:
                    return 6;
                case SparkModelType.TALMELIA_ONE:
                    return License.TimingMapsCount;
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    if (mapType == MapType.MAP_TIMING) {
                        // Partner features take priority over both firmware thresholds. A device
                        // reporting Valid features with a count of 0 therefore yields 0 here, not
                        // 4 or 6.
                        if(this.State.CurrentPartnerFeatures.Valid)
                        {
                            return this.State.CurrentPartnerFeatures.TimingMapsCount;
                        } else if (FirmwareBuild >= 2006000) {
                            return 4;
                        } else {
                            return 6;
                        }
                    } else if (mapType == MapType.MAP_INJECTOR) {
                        if (this.State.CurrentPartnerFeatures.Valid) {
                            return this.State.CurrentPartnerFeatures.InjectorMapsCount;
                        }
                        return 1;
                    } else if (mapType == MapType.MAP_POWERJET) {
                        if (this.State.CurrentPartnerFeatures.Valid) {
                            return this.State.CurrentPartnerFeatures.PowerjetMapsCount;
                        }
                        return 1;
                    } else if (mapType == MapType.MAP_POWERVALVE) {
                        if (this.State.CurrentPartnerFeatures.Valid) {
                            return this.State.CurrentPartnerFeatures.PowervalveMapsCount;
                        } else if (FirmwareBuild >= 2006000) {
                            return 2;
                        } else {
                            return 1;
                        }
                    } else {
                        return 1;
                    }
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Returns the number of points per map. BASIC, PLUS and ONE handle only timing maps: 20
        /// points from firmware 3000000, 10 before it; any other type throws NotSupportedException.
        /// DEVELOPMENT and the elreTo group give timing 30 from 3000000 and 20 before it, injector
        /// 399 and powervalve 10; any other type, MAP_POWERJET included, throws. Undeclared model
        /// values give 10 for every type. Callers should only pass types this method handles for
        /// the model.
        /// </summary>
        public uint GetMapPointsCount(MapType mapType)
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                case SparkModelType.TALMELIA_ONE:
                    if(mapType == MapType.MAP_TIMING)
                    {
                        // The cast is needed because the conditional yields an int. Example:
                        // firmware 2999999 gives 10, and 3000000 gives 20.
                        return (uint)((FirmwareBuild >= 3000000) ? 20 : 10);
                    }
                    throw new NotSupportedException();
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    if (mapType == MapType.MAP_TIMING) {
                        return (uint)((FirmwareBuild >= 3000000) ? 30 : 20);
                    } else if(mapType == MapType.MAP_INJECTOR)
                    {
                        return 399;
                    } else if(mapType == MapType.MAP_POWERVALVE)
                    {
                        return 10;
                    }
                    throw new NotSupportedException();
                default:
                    return 10;
            }
        }

        /// <summary>
        /// BASIC, PLUS and ONE need firmware 28000000 and hardware revision 2 or more; a revision
        /// string that does not parse gives 0 and fails. The elreTo group needs only firmware
        /// 1005000. DEVELOPMENT is not listed and falls to false.
        /// </summary>
        public bool SupportsPickupSensorThreshold()
        {
            switch(ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                case SparkModelType.TALMELIA_ONE:
                    return FirmwareBuild >= 28000000 && HardwareBuild >= 2;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return FirmwareBuild >= 1005000;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only BASIC, PLUS and ONE below firmware 28000000 qualify. For BASIC and PLUS this is the
        /// exact complement of SupportsSignalRpmTest, which starts at that build, so exactly one of
        /// the two tests is offered at any firmware. Every elreTo member and DEVELOPMENT get false.
        /// </summary>
        public bool SupportsLedRpmTest()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                case SparkModelType.TALMELIA_ONE:
                    return FirmwareBuild < 28000000;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// TALMELIA_ONE follows its licence instead of the firmware threshold, so it may have both
        /// tests, one, or neither. For example, firmware 27000000 with licence support offers both.
        /// </summary>
        public bool SupportsSignalRpmTest()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                    return FirmwareBuild >= 28000000;
                case SparkModelType.TALMELIA_ONE:
                    return License.SupportsSignalRpmTest;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// DEVELOPMENT always qualifies. GetSupportedQuickShiftModes and
        /// GetSupportedQuickShiftTypes return empty arrays whenever this is false.
        /// </summary>
        public bool SupportsQuickShift()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                    return FirmwareBuild >= 28000000;
                case SparkModelType.TALMELIA_ONE:
                    return License.SupportsQuickShift;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // elreTo quick shift starts at 1004000. Basic and Plus need 28000000 and the
                    // One needs its licence.
                    return FirmwareBuild >= 1004000;
                case SparkModelType.DEVELOPMENT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only DEVELOPMENT and the elreTo group can qualify; everything else, ONE included, gets
        /// false.
        /// </summary>
        public bool SupportsLaunchControl() {
            switch(ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                    return true;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // Hardware revision 10, or 12 and above, passes, but 11 does not. At firmware
                    // 3003000, revision 11 gives false while 10 or 13 gives true.
                    return FirmwareBuild >= 3003000 && (HardwareBuild == 10 || HardwareBuild >= 12);
                default:
                    return false;
            }
        }

        /// <summary>
        /// TWOSTATE is always present. PUSHBUTTON is added for development units and for elreTo
        /// models with firmware 3003000 or later.
        /// </summary>
        public SwitchType[] GetSupportedSwitchTypes()
        {
            // The initial capacity of 1 only sizes the list; adding PUSHBUTTON grows it. TWOSTATE
            // stays first in the result.
            List<SwitchType> types = new List<SwitchType>(1) { SwitchType.TWOSTATE };

            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                    types.Add(SwitchType.PUSHBUTTON);
                    break;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    if (FirmwareBuild >= 3003000) {
                        types.Add(SwitchType.PUSHBUTTON);
                    }
                    break;
            }

            return types.ToArray();
        }

        /// <summary>
        /// The firmware check for the timing mode does not look at the model. BASIC or PLUS units
        /// that pass SupportsQuickShift at 28000000 or above also get TIMING, since that build
        /// exceeds 3003000. DEVELOPMENT with an empty FirmwareVersion gets CUTOFF only.
        /// </summary>
        public QuickShiftMode[] GetSupportedQuickShiftModes()
        {
            List<QuickShiftMode> types = new List<QuickShiftMode>();

            if (SupportsQuickShift())
            {
                types.Add(QuickShiftMode.QUICKSHIFT_MODE_CUTOFF);
                if (FirmwareBuild >= 3003000) {
                    types.Add(QuickShiftMode.QUICKSHIFT_MODE_TIMING);
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// Same shape as GetSupportedQuickShiftModes, with PIEZO gated at 3003004. An elreTo unit
        /// at firmware 3003003 gets SWITCH only; at 3003004 it gets both.
        /// </summary>
        public QuickShiftSensorType[] GetSupportedQuickShiftTypes()
        {
            List<QuickShiftSensorType> types = new List<QuickShiftSensorType>();

            if (SupportsQuickShift())
            {
                types.Add(QuickShiftSensorType.QUICKSHIFT_TYPE_SWITCH);
                if (FirmwareBuild >= 3003004) {
                    types.Add(QuickShiftSensorType.QUICKSHIFT_TYPE_PIEZO);
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// NTC_INPUT_TR is always first. DEVELOPMENT adds BETA unconditionally and the elreTo group
        /// adds it from firmware 3002000; other models get TR alone.
        /// </summary>
        public NtcInputType[] GetSupportedNtcInputTypes()
        {
            List<NtcInputType> types = new List<NtcInputType>(1) { NtcInputType.NTC_INPUT_TR };

            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                    types.Add(NtcInputType.NTC_INPUT_BETA);
                    break;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    if (FirmwareBuild >= 3002000) {
                        types.Add(NtcInputType.NTC_INPUT_BETA);
                    }
                    break;
            }

            return types.ToArray();
        }

        /// <summary>
        /// True for every declared ModelType, since GetOnlineManualUrl returns null only for values
        /// outside them.
        /// </summary>
        public bool HasOnlineManual()
        {
            return GetOnlineManualUrl() != null;
        }
        /// <summary>
        /// Same test as HasUpgradableLicense: true for DEVELOPMENT and TALMELIA_ONE only.
        /// </summary>
        public bool IsLicenseBased()
        {
            return ModelType == SparkModelType.DEVELOPMENT || ModelType == SparkModelType.TALMELIA_ONE;
        }
        public bool HasUpgradableLicense()
        {
            return ModelType == SparkModelType.DEVELOPMENT || ModelType == SparkModelType.TALMELIA_ONE;
        }

        /// <summary>
        /// For BASIC and PLUS this is false at any firmware, because SupportsLogging returns false
        /// for them. In that group only ONE, with a logging licence and firmware 29004000, passes.
        /// DEVELOPMENT and the elreTo group get true without checking firmware or SupportsLogging.
        /// </summary>
        public bool SupportsLogRename()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_ONE:
                case SparkModelType.TALMELIA_PLUS:
                    return SupportsLogging() && FirmwareBuild >= 29004000;
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// BASIC, PLUS and ONE need firmware 29005000. DEVELOPMENT and the elreTo group are always
        /// true, and undeclared values false.
        /// </summary>
        public bool SupportsSingleMapDelete()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_ONE:
                case SparkModelType.TALMELIA_PLUS:
                    return FirmwareBuild >= 29005000;
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The firmware thresholds differ by family: 29005002 for BASIC, PLUS and ONE, and 1004000
        /// for the elreTo group. DEVELOPMENT is always true.
        /// </summary>
        public bool SupportsEngineTurnOff()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                case SparkModelType.TALMELIA_ONE:
                    return FirmwareBuild >= 29005002;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return FirmwareBuild >= 1004000;
                case SparkModelType.DEVELOPMENT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Virtual and false here; a subclass may override it.
        /// </summary>
        public virtual bool SupportsMonitorWhileLogging()
        {
            return false;
        }

        /// <summary>
        /// Virtual, so a subclass may change the answer. BASIC, PLUS and ONE need firmware
        /// 29006000, and DEVELOPMENT always qualifies.
        /// </summary>
        public virtual bool SupportsLockPin()
        {
            switch (ModelType) {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                case SparkModelType.TALMELIA_ONE:
                    return FirmwareBuild >= 29006000;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // This is a strict comparison: a build equal to 1000000 gives false, and
                    // 1000001 gives true.
                    return FirmwareBuild > 1000000;
                case SparkModelType.DEVELOPMENT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// DEVELOPMENT lists all four types in a fixed order that differs from the elreTo order of
        /// timing, powervalve, injector, then powerjet. TALMELIA_ELRETO_IGNITION is grouped with
        /// the timing-only models, and undeclared values also get timing only.
        /// </summary>
        public MapType[] GetSupportedMapType()
        {
            switch (ModelType) {
                case SparkModelType.TALMELIA_BASIC:
                case SparkModelType.TALMELIA_PLUS:
                case SparkModelType.TALMELIA_ONE:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                    return [ MapType.MAP_TIMING ];
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    List<MapType> list = [
                        MapType.MAP_TIMING,
                        MapType.MAP_POWERVALVE,
                        MapType.MAP_INJECTOR,
                    ];
                    // Powerjet maps join at firmware 1003001, the same build at which
                    // GetSupportedPowerJetActivationModes starts offering the threshold modes.
                    if (FirmwareBuild >= 1003001) {
                        list.Add(MapType.MAP_POWERJET);
                    }
                    return list.ToArray();
                case SparkModelType.DEVELOPMENT:
                    return [
                        MapType.MAP_TIMING,
                        MapType.MAP_INJECTOR,
                        MapType.MAP_POWERJET,
                        MapType.MAP_POWERVALVE,
                    ];
            }
            return [ MapType.MAP_TIMING ];
        }

        /// <summary>
        /// DEVELOPMENT and the elreTo group get SERVO, SOLENOID and DC in that order. Every other
        /// model returns an empty array early.
        /// </summary>
        public PowerValveType[] GetSupportedPowerValveTypes()
        {
            List<PowerValveType> types = new List<PowerValveType>();

            switch (this.ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    types.AddRange([PowerValveType.POWERVALVE_TYPE_SERVO, PowerValveType.POWERVALVE_TYPE_SOLENOID, PowerValveType.POWERVALVE_TYPE_DC]);
                    break;
                default:
                    return [];
            }
            return types.ToArray();
        }

        /// <summary>
        /// Servo and DC valves are map-driven. SOLENOID, and any other value, falls through to RPM
        /// activation. The model type is not consulted.
        /// </summary>
        public PowerValveActivationType GetPowerValveActivationType(PowerValveType t)
        {
            if(t == PowerValveType.POWERVALVE_TYPE_DC || t == PowerValveType.POWERVALVE_TYPE_SERVO)
            {
                return PowerValveActivationType.POWERVALVE_ACTIVATION_MAP;
            }
            return PowerValveActivationType.POWERVALVE_ACTIVATION_RPM;
        }

        /// <summary>
        /// Depends only on FirmwareBuild, not on ModelType. Below 1003001 the result is empty, from
        /// 1003001 it holds the threshold pair, and from 1008000 it also holds the progressive
        /// pair.
        /// </summary>
        public PowerJetActivationModeStruct[] GetSupportedPowerJetActivationModes()
        {
            List<PowerJetActivationModeStruct> modes = new List<PowerJetActivationModeStruct>();
            if(FirmwareBuild >= 1003001) // 1.3.1 Threshold
            {
                modes.Add(new PowerJetActivationModeStruct { BaseMode = PowerJetActivationMode.THRESHOLD, InvertedMode = PowerJetActivationMode.THRESHOLD_INVERTED } );
            }
            if(FirmwareBuild >= 1008000) // 1.8.0 Progressive
            {
                modes.Add(new PowerJetActivationModeStruct { BaseMode = PowerJetActivationMode.PROGRESSIVE, InvertedMode = PowerJetActivationMode.PROGRESSIVE_INVERTED });
            }
            return modes.ToArray();
        }

        /// <summary>
        /// The exact opposite of GetConfigurationType: true for precisely the models that get
        /// LEGACY there.
        /// </summary>
        public bool SupportsLegacyConfiguration()
        {
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// BASIC and PLUS share one pair of manual links, and ONE and DEVELOPMENT share another.
        /// Each pair picks its Italian entry when the current UI culture's two-letter language is
        /// "it", and the English one otherwise. The elreTo models get one language-independent
        /// link, with the legacy model separate from the rest. null is returned only for undeclared
        /// values.
        /// </summary>
        public string? GetOnlineManualUrl()
        {
            if(ModelType == SparkModelType.TALMELIA_BASIC || ModelType == SparkModelType.TALMELIA_PLUS)
            {
                if(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "it") return "https://docs.example/resources/manuals/view.php?url=TALMELIA_manuale_utente_rev7.pdf";
                return "https://docs.example/resources/manuals/view.php?url=TALMELIA_user_manual_rev7.pdf";
            } else if(ModelType == SparkModelType.TALMELIA_ONE || ModelType == SparkModelType.DEVELOPMENT) {
                if(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "it") {
                    return "https://docs.example/manuals/talmelia-one-ita";
                }
                return "https://docs.example/manuals/talmelia-one-eng";
            } else if(ModelType == SparkModelType.TALMELIA_ELRETO_LEGACY) {
                return "https://docs.example/manuals/elreto-legacy";
            } else if(ModelType == SparkModelType.TALMELIA_ELRETO_IGNITION || ModelType == SparkModelType.TALMELIA_ELRETO_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_H || ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_L || ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_B || ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU) {
                return "https://docs.example/manuals/elreto";
            }
            return null;
        }

        /// <summary>
        /// Every member not listed, and any undeclared value, gets LEGACY.
        /// </summary>
        public ConfigurationType GetConfigurationType()
        {
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return ConfigurationType.STANDARD;
            }
            return ConfigurationType.LEGACY;
        }

        /// <summary>
        /// On elreTo models other than the legacy one, hardware revision 7 and later returns an
        /// empty list before any function is added. Every other model always gets an empty list.
        /// </summary>
        public List<MultiPurposePinFunctionType> GetSupportedMultiPurposePinFunctionTypes()
        {
            List<MultiPurposePinFunctionType> functions = new List<MultiPurposePinFunctionType>();
            // TALMELIA_ELRETO_LEGACY and DEVELOPMENT are not in this test, so they get an empty
            // list.
            if(ModelType == SparkModelType.TALMELIA_ELRETO_IGNITION || ModelType == SparkModelType.TALMELIA_ELRETO_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_H || ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_L || ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_B || ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU) {
                if (this.HardwareBuild >= 7) {
                    return functions;
                }
                // Below hardware revision 7, digital quick shift is offered at any firmware, and
                // switch-off joins from firmware 2007000. For example, revision 5 at firmware
                // 2006000 gives one function, and at 2007000 two.
                functions.Add(MultiPurposePinFunctionType.MULTIPRP_FUNC_QUICKSHIFT_D);
                if (this.FirmwareBuild >= 2007000) {
                    functions.Add(MultiPurposePinFunctionType.MULTIPRP_FUNC_SWITCHOFF);
                }
            }
            return functions;
        }

        /// <summary>
        /// Each Index is a single-bit value, from 2 up to 8192. Bit 1 is unused. The indexes are
        /// presumably tested against LockedFunctionsMask; the list is empty for firmware below
        /// 2006000 and for the legacy elreTo model.
        /// </summary>
        public List<LockedFunction> GetSupportedLockedFunctions()
        {
            // A new list is built on each call, with the Description texts read from Resources at
            // that moment. The thirteen values are consecutive powers of two that together sum to
            // 16382. DEVELOPMENT, like the legacy model, fails this model test and gets the empty
            // list.
            if (ModelType == SparkModelType.TALMELIA_ELRETO_IGNITION || ModelType == SparkModelType.TALMELIA_ELRETO_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_H || ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_L || ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU || ModelType == SparkModelType.TALMELIA_ELRETO_B || ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU) {
                if (FirmwareBuild >= 2006000) {
                    return new List<LockedFunction>() {
                        new LockedFunction (2u, Resources.LockedFunctionConfigW),
                        new LockedFunction (4u, Resources.LockedFunctionTimingMapsRW),
                        new LockedFunction (8u, Resources.LockedFunctionTimingMapsActivate),
                        new LockedFunction (16u, Resources.LockedFunctionInjectorMapsRW),
                        new LockedFunction (32u, Resources.LockedFunctionInjectorMapsActivate),
                        new LockedFunction (64u, Resources.LockedFunctionPowerjetMapsRW),
                        new LockedFunction (128u, Resources.LockedFunctionPowerjetMapsActivate),
                        new LockedFunction (256u, Resources.LockedFunctionPowervalveMapsRW),
                        new LockedFunction (512u, Resources.LockedFunctionPowervalveMapsActivate),
                        new LockedFunction (1024u, Resources.LockedFunctionMultiPurpose),
                        new LockedFunction (2048u, Resources.LockedFunctionQuickShift),
                        new LockedFunction (4096u, Resources.LockedFunctionMapSwitch),
                        new LockedFunction (8192u, Resources.LockedFunctionMapJump),
                    };
                }
            }
            return new List<LockedFunction>();
        }

        /// <summary>
        /// Falls back to 100 whenever the partner features are not Valid, regardless of ModelType.
        /// Otherwise the device-reported percentage is returned unchanged.
        /// </summary>
        public int GetPowerValveMaxAperturePercent() {
            if (this.State.CurrentPartnerFeatures.Valid)
            {
                return this.State.CurrentPartnerFeatures.PowerValveMaxAperturePercent;
            }
            return 100;
        }

        /// <summary>
        /// DEVELOPMENT always qualifies, the elreTo group from firmware 2008000, and other models
        /// never.
        /// </summary>
        public bool SupportsBist()
        {
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                    return true;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return FirmwareBuild >= 2008000;
                default:
                    return false;
            }
        }

        /// <summary>
        /// DEVELOPMENT always qualifies. The elreTo group qualifies from firmware 3002000, the same
        /// build at which GetSupportedNtcInputTypes adds BETA.
        /// </summary>
        public bool SupportsAdvancedConfiguration()
        {
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                    return true;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return FirmwareBuild >= 3002000;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stators accumulate as the firmware build increases, so a newer build's list always
        /// contains an older build's list. Non-elreTo, non-development models get an empty array.
        /// </summary>
        public EngineIgnition[] GetSupportedEngineIgnitions()
        {
            List<EngineIgnition> list = new List<EngineIgnition>();
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // These eight entries are present at any firmware, including build 0 from an
                    // unparsed version string.
                    list.AddRange([EngineIgnition.STATOR_PVL_1007DIGITAL_CW,
                            EngineIgnition.STATOR_PVL_1007DIGITAL_CCW,
                            EngineIgnition.STATOR_PVL_1443ANALOG_CW,
                            EngineIgnition.STATOR_PVL_1443ANALOG_CCW,
                            EngineIgnition.STATOR_SELETTRA_KZ3200WANALOG_CW,
                            EngineIgnition.STATOR_SELETTRA_KZ3200WANALOG_CCW,
                            EngineIgnition.STATOR_SELETTRA_NO2019ANALOG_CW,
                            EngineIgnition.STATOR_SELETTRA_NO2019ANALOG_CCW]);
                    // Worked count of the list: 8 at the base, 10 from 1001000, 12 from 1005000,
                    // 14 from 1006000, 16 from 1007000, 17 from 2000000, 21 from 2002000, 22 from
                    // 2006000, 24 from 2007004, 25 from 2009001 and 26 from 3003003.
                    if (FirmwareBuild >= 1001000)
                    {
                        list.AddRange([EngineIgnition.STATOR_PVL_1042DIGITAL_CW,
                            EngineIgnition.STATOR_PVL_1042DIGITAL_CCW]);
                    }
                    if (FirmwareBuild >= 1005000)
                    {
                        list.AddRange([EngineIgnition.STATOR_PVL_1419_CW, EngineIgnition.STATOR_PICKUP]);
                    }
                    if (FirmwareBuild >= 1006000)
                    {
                        list.AddRange([EngineIgnition.STATOR_MHR_TEAM2_CW, EngineIgnition.STATOR_MHR_TEAM2_CCW]);
                    }
                    if (FirmwareBuild >= 1007000)
                    {
                        list.AddRange([EngineIgnition.STATOR_SELETTRA_NO2019ITALKIT_CW, EngineIgnition.STATOR_SELETTRA_NO2019ITALKIT_CCW]);
                    }
                    if (FirmwareBuild >= 2000000)
                    {
                        list.AddRange([EngineIgnition.STATOR_PICKUP_MULTIPULSE]);
                    }
                    if (FirmwareBuild >= 2002000)
                    {
                        list.AddRange([EngineIgnition.STATOR_SELETTRA_P3356E_CW, 
                            EngineIgnition.STATOR_SELETTRA_P3356E_CCW,
                            EngineIgnition.STATOR_PVL_1018VESPA_CW,
                            EngineIgnition.STATOR_PVL_1018VESPA_CCW]);
                    }
                    if (FirmwareBuild >= 2006000)
                    {
                        list.AddRange([EngineIgnition.STATOR_SIPSPORT_VESPA]);
                    }
                    if (FirmwareBuild >= 2007004)
                    {
                        list.AddRange([EngineIgnition.STATOR_PVL_1442_CW, EngineIgnition.STATOR_PVL_1442_CCW]);
                    }
                    if(FirmwareBuild >= 2009001)
                    {
                        list.AddRange([EngineIgnition.STATOR_4STROKE_1PULSE]);
                    }
                    if(FirmwareBuild >= 3003003)
                    {
                        list.AddRange([EngineIgnition.STATOR_IDM_VESPA]);
                    }
                    break;
            }
            return list.ToArray();
        }

        public bool SupportsSensors()
        {
            // SupportsSensors, SupportsPowerjet, SupportsPowervalve and SupportsWaterPump are
            // limited to the four ECU variants. GetSupportedMapType still lists powervalve and
            // powerjet maps for some non-ECU elreTo models.
            return ModelType == SparkModelType.TALMELIA_ELRETO_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU;
        }

        /// <summary>
        /// Decided by model alone, with the same four ECU members as SupportsSensors. Firmware is
        /// not checked here, whereas GetSupportedPowerJetActivationModes checks only firmware.
        /// </summary>
        public bool SupportsPowerjet()
        {
            return ModelType == SparkModelType.TALMELIA_ELRETO_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU;
        }

        /// <summary>
        /// Same four ECU members as SupportsSensors. Which valve types and activation modes apply
        /// is decided separately by GetSupportedPowerValveTypes and GetPowerValveActivationType.
        /// </summary>
        public bool SupportsPowervalve()
        {
            return ModelType == SparkModelType.TALMELIA_ELRETO_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU;
        }

        /// <summary>
        /// Same four ECU members again. Nothing in this class chooses between the PumpType or
        /// WaterPumpActivationMode values.
        /// </summary>
        public bool SupportsWaterPump()
        {
            return ModelType == SparkModelType.TALMELIA_ELRETO_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_H_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_L_ECU ||
                                    ModelType == SparkModelType.TALMELIA_ELRETO_B_ECU;
        }

        public int[] GetPickupSensitivityRange()
        {
            switch(ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // The sensitivity scale widens from 0–15 to 0–100 from firmware 3000001 on.
                    // The array is always two elements, minimum then maximum. The legacy elreTo
                    // model is not listed here, so it always gets 0–100.
                    return FirmwareBuild >= 3000001 ? [0, 100] : [0, 15];
            }
            // BASIC, PLUS, ONE and undeclared values also land here and get [0, 100] at any
            // firmware.
            return [0, 100];
        }

        /// <summary>
        /// The H and L ignition variants, the L ECU, Ignition and legacy elreTo are not battery
        /// operated. The B variant is battery operated even without ECU.
        /// </summary>
        public bool IsBatteryOperated()
        {
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return true;
            }
            // Undeclared values and every model not listed above, BASIC, PLUS and ONE included,
            // report false.
            return false;
        }

        /// <summary>
        /// DEVELOPMENT always reports 2. The elreTo group reports 2 from firmware 3000000, the same
        /// build at which GetMapPointsCount raises the timing point counts. BASIC, PLUS, ONE and
        /// undeclared values report 1.
        /// </summary>
        public uint GetApiVersion()
        {
            switch(ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                    return 2;
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return FirmwareBuild >= 3000000 ? 2u : 1u;
            }
            return 1;
        }

        internal uint GetMinimumLimiterValue()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    // From firmware 3002012 on, the limiter may be set to 0. Before that, and for
                    // non-elreTo models, the lower bound is 500.
                    return FirmwareBuild >= 3002012 ? 0u : 500;
            }
            return 500;
        }

        /// <summary>
        /// Only the elreTo group qualifies, from firmware 3003000. DEVELOPMENT is not listed and
        /// gets false, unlike most checks that group it with elreTo.
        /// </summary>
        internal bool SupportsPowerValveInverted()
        {
            switch (ModelType)
            {
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return FirmwareBuild >= 3003000;
            }
            return false;
        }

        /// <summary>
        /// Used together with GetRecoverableHwRevisions, which lists revisions 8 to 13. The legacy,
        /// Ignition and ECU elreTo models are not in this list.
        /// </summary>
        public static SparkModelType[] GetRecoverableModelTypes()
        {
            return [ SparkModelType.TALMELIA_ELRETO_H, SparkModelType.TALMELIA_ELRETO_H_ECU, SparkModelType.TALMELIA_ELRETO_L, SparkModelType.TALMELIA_ELRETO_L_ECU, SparkModelType.TALMELIA_ELRETO_B, SparkModelType.TALMELIA_ELRETO_B_ECU ];
        }

        /// <summary>
        /// Six fixed values, 8 through 13 inclusive; a new array is created on each call.
        /// </summary>
        public static uint[] GetRecoverableHwRevisions()
        {
            return [8, 9, 10, 11, 12, 13];
        }

        /// <summary>
        /// The elreTo group and DEVELOPMENT need both hardware revision 13 or higher and firmware
        /// 3004000, so either value alone can block them. For example, revision 12 at firmware
        /// 3004000 gives false. Revision 13 is also the highest value in GetRecoverableHwRevisions.
        /// </summary>
        internal bool SupportsOtaFirmwareUpgrade()
        {
            switch (ModelType)
            {
                case SparkModelType.DEVELOPMENT:
                case SparkModelType.TALMELIA_ELRETO_LEGACY:
                case SparkModelType.TALMELIA_ELRETO_IGNITION:
                case SparkModelType.TALMELIA_ELRETO_ECU:
                case SparkModelType.TALMELIA_ELRETO_H:
                case SparkModelType.TALMELIA_ELRETO_H_ECU:
                case SparkModelType.TALMELIA_ELRETO_L:
                case SparkModelType.TALMELIA_ELRETO_L_ECU:
                case SparkModelType.TALMELIA_ELRETO_B:
                case SparkModelType.TALMELIA_ELRETO_B_ECU:
                    return HardwareBuild >= 13 && FirmwareBuild >= 3004000;
            }
            // BASIC, PLUS, ONE and undeclared values never qualify.
            return false;
        }
    }
}
