using System;

namespace TalmeLia.Models
{
    /// <summary>
    /// TalmeLia 1 configuration. <br />
    /// This TalmeLia One configuration corresponds to a subset of possibilities of the full configuration set of TalmeLia boxes.
    /// </summary>
    public class TalmeLiaOneConfiguration : BaseSparkConfiguration, IEquatable<TalmeLiaOneConfiguration>
    {
        /// <summary>
        /// The pulse width parameter
        /// </summary>
        public int PulseWidth { get; set; }

        /// <summary>
        /// Is the pulse width parameter configurable.
        /// </summary>
        public bool ConfigurablePulseWidth { get; internal set; }

        /// <summary>
        /// The pickup sensor threshold parameter
        /// </summary>
        public int PickupSensorThreshold { get; set; }

        /// <summary>
        /// Is the pickup sensor threshold parameter configurable.
        /// </summary>
        public bool ConfigurablePickupSensor { get; internal set; }

        /// <summary>
        /// Spark signals per turn (1 or 2, defaults to 1)
        /// </summary>
        public int SignalPerTurn { get; set; }

        /// <summary>
        /// Ignition type (CDI, TCI, defaults to CDI)
        /// </summary>
        public IgnitionType IgnitionType { get; set; }

        /// <summary>
        /// Spark polarity (0 or 1, defaults to 0)
        /// </summary>
        public Polarity Polarity { get; set; }

        /// <summary>
        /// Does the configuration use a battery (defaults to false)
        /// </summary>
        public bool Battery { get; set; }

        /// <summary>
        /// Creates a new default TalmeLiaOneConfiguration <br />
        /// CDI polarity 0 without battery, pulse width = 0, no configurable pulse width or pickup sensor threshold
        /// </summary>
        public TalmeLiaOneConfiguration()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a new default TalmeLiaOneConfiguration with a name <br />
        /// CDI polarity 0 without battery, pulse width = 0, no configurable pulse width or pickup sensor threshold
        /// </summary>
        public TalmeLiaOneConfiguration(string name)
            : base(name)
        {
            // These defaults differ from the standard presets, which use a pulse width of 200,
            // 2000 or 0 and leave the pickup sensor threshold at 0.
            SignalPerTurn = 1;
            IgnitionType = IgnitionType.CDI;
            Polarity = Polarity.ZERO;
            Battery = false;
            PulseWidth = 0;
            ConfigurablePulseWidth = false;
            // The threshold takes no part in Equals or GetHashCode, so a changed threshold alone
            // never makes two configurations unequal.
            PickupSensorThreshold = 11;
            ConfigurablePickupSensor = false;
        }

        /// <summary>
        /// Creates a new TalmeLiaOneConfiguration 
        /// </summary>
        public TalmeLiaOneConfiguration(string name, int signalPerTurn, IgnitionType ignitionType, Polarity polarity, bool battery, int pulseWidth, bool configurablePulseWidth, bool configurablePickupSensor)
            : base(name)
        {
            SignalPerTurn = signalPerTurn;
            IgnitionType = ignitionType;
            Polarity = polarity;
            Battery = battery;
            PulseWidth = pulseWidth;
            ConfigurablePulseWidth = configurablePulseWidth;
            // PickupSensorThreshold is not assigned here, so every preset built with this
            // constructor keeps the int default of 0, while the name-only constructor sets 11.
            ConfigurablePickupSensor = configurablePickupSensor;
        }

        /// <summary>
        /// TalmeLia One configuration equality. <br />
        /// The pickup sensor threshold never intervenes in equality checks.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Object equality always includes the name, so two presets with identical settings but
            // different names are unequal here.
            return Equals(obj, true);
        }

        /// <summary>
        /// TalmeLia One configuration equality. <br />
        /// The name is only compared when checkName is true.
        /// </summary>
        public bool Equals(object obj, bool checkName)
        {
            // A non-TalmeLiaOneConfiguration, including null, falls back to the base comparison,
            // so mixed-type equality is decided by BaseSparkConfiguration.
            if (!(obj is TalmeLiaOneConfiguration)) return base.Equals(obj);
            TalmeLiaOneConfiguration other = obj as TalmeLiaOneConfiguration;
            // After the type check above, this cast cannot yield null, so the false branch is not
            // reached.
            if (other != null)
                return (checkName ? Name == other.Name : true) && SignalPerTurn == other.SignalPerTurn && IgnitionType == other.IgnitionType &&
                       Polarity == other.Polarity && Battery == other.Battery && PulseWidth == other.PulseWidth;
            else return false;
        }

        /// <summary>
        /// TalmeLia One configuration equality. <br />
        /// The pickup sensor threshold never intervenes in equality checks.
        /// </summary>
        public bool Equals(TalmeLiaOneConfiguration other)
        {
            // Forwards to the object overload, so a null argument goes through the base comparison
            // rather than returning false directly.
            return Equals(other, true);
        }

        public override int GetHashCode()
        {
            // The hash covers Name, SignalPerTurn, IgnitionType, Polarity and Battery but not
            // PulseWidth, so objects equal under Equals still hash alike. Equals(obj, false)
            // ignores the name, so presets equal under that call may hash differently and cannot
            // be matched through hash-based collections.
            return HashCode.Combine(Name, SignalPerTurn, IgnitionType, Polarity, Battery);
        }

        public override string ToString()
        {
            // Returns null for a configuration built without a name, such as one from the
            // parameterless constructor.
            return Name;
        }

        #region Standard configurations 

        /// <summary>
        /// The eight CDI presets span every combination of 1 or 2 signals per turn, polarity zero
        /// or one, and with or without battery: 2 × 2 × 2 = 8, all with pulse width 200.
        /// </summary>
        public static readonly TalmeLiaOneConfiguration CDI1Cycle0 =
            new TalmeLiaOneConfiguration("CDI 1 cycle-0", 1, IgnitionType.CDI, Polarity.ZERO, false, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI1Cycle0Bat =
            new TalmeLiaOneConfiguration("CDI 1 cycle-0 with battery", 1, IgnitionType.CDI, Polarity.ZERO, true, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI1Cycle1 =
            new TalmeLiaOneConfiguration("CDI 1 cycle-1", 1, IgnitionType.CDI, Polarity.ONE, false, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI1Cycle1Bat =
            new TalmeLiaOneConfiguration("CDI 1 cycle-1 with battery", 1, IgnitionType.CDI, Polarity.ONE, true, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI2Cycle0 =
            new TalmeLiaOneConfiguration("CDI 2 cycles-0", 2, IgnitionType.CDI, Polarity.ZERO, false, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI2Cycle0Bat =
            new TalmeLiaOneConfiguration("CDI 2 cycles-0 with battery", 2, IgnitionType.CDI, Polarity.ZERO, true, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI2Cycle1 =
            new TalmeLiaOneConfiguration("CDI 2 cycles-1", 2, IgnitionType.CDI, Polarity.ONE, false, 200, false, false);

        public static readonly TalmeLiaOneConfiguration CDI2Cycle1Bat =
            new TalmeLiaOneConfiguration("CDI 2 cycles-1 with battery", 2, IgnitionType.CDI, Polarity.ONE, true, 200, false, false);

        /// <summary>
        /// The three TCI presets all use the battery and one signal per turn, and are the only
        /// presets marking the pickup sensor as configurable. None marks the pulse width as
        /// configurable.
        /// </summary>
        public static readonly TalmeLiaOneConfiguration TCIptsBat =
            new TalmeLiaOneConfiguration("TCI Points contact sensor with battery", 1, IgnitionType.TCI, Polarity.ONE, true, 2000, false, true);

        public static readonly TalmeLiaOneConfiguration TCIas0Bat =
            new TalmeLiaOneConfiguration("TCI active sensor-0 with battery", 1, IgnitionType.TCI, Polarity.ZERO, true, 0, false, true);

        public static readonly TalmeLiaOneConfiguration TCIas1Bat =
            new TalmeLiaOneConfiguration("TCI active sensor-1 with battery", 1, IgnitionType.TCI, Polarity.ONE, true, 0, false, true);

        #endregion
    }
}
