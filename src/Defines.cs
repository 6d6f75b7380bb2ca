/*
 * Gathers the fixed bounds, step sizes and defaults that the app's settings use. Each bound not
 * already declared as decimal is stored in its natural type (int, uint, ushort or float). It is
 * mirrored by a get-only property with the _d suffix, which converts it to decimal on every read.
 * The RPM maxima come from App.RPM_LIMIT_MAX, so the top of those ranges follows that single
 * value.
 */
namespace TalmeLia
{
    public class Defines
    {    
        /// <summary>
        /// NONE (-1) sits outside the 0-based values; SetCurrentCommunicator rejects it unless a
        /// communicator was registered under it.
        /// </summary>
        public enum InterfaceType
        {
            NONE = -1,
            SIMULATED = 0,
            BLUETOOTH_LE = 1,
            BLUETOOTH_LE_OTA = 2,
            USB = 3
        }

        /// <summary>
        /// These defaults are already decimal, so they have no _d twin.
        /// </summary>
        public static readonly decimal STARTUP_REV_NUM_DEFAULT = 1;

        public static readonly decimal IGNITION_DELAY_DEFAULT = 0;
        public static readonly decimal IGNITION_COIL_DWELL_DEFAULT = 1500;

        /// <summary>
        /// Lower-end bounds of [-50, 0] and [100, 5000]. The _d twins cast on every access, so
        /// SENSOR_TMIN_MIN_d yields -50m.
        /// </summary>
        public static readonly int SENSOR_TMIN_MIN = -50;
        public static readonly int SENSOR_TMIN_MAX = 0;
        public static readonly uint SENSOR_RMIN_MIN = 100;
        public static readonly uint SENSOR_RMIN_MAX = 5000;
        public static decimal SENSOR_TMIN_MIN_d { get { return (decimal)SENSOR_TMIN_MIN; } }
        public static decimal SENSOR_TMIN_MAX_d { get { return (decimal)SENSOR_TMIN_MAX; } }
        public static decimal SENSOR_RMIN_MIN_d { get { return (decimal)SENSOR_RMIN_MIN; } }
        public static decimal SENSOR_RMIN_MAX_d { get { return (decimal)SENSOR_RMIN_MAX; } }

        /// <summary>
        /// Upper-end bounds of 50 to 250 and 20000 to 100000. Both start above the lower-end maxima
        /// of 0 and 5000, so the lower and upper ranges cannot overlap.
        /// </summary>
        public static readonly uint SENSOR_TMAX_MIN = 50;
        public static readonly uint SENSOR_TMAX_MAX = 250;
        public static readonly uint SENSOR_RMAX_MIN = 20000;
        public static readonly uint SENSOR_RMAX_MAX = 100000;
        public static decimal SENSOR_TMAX_MIN_d { get { return (decimal)SENSOR_TMAX_MIN; } }
        public static decimal SENSOR_TMAX_MAX_d { get { return (decimal)SENSOR_TMAX_MAX; } }
        public static decimal SENSOR_RMAX_MIN_d { get { return (decimal)SENSOR_RMAX_MIN; } }
        public static decimal SENSOR_RMAX_MAX_d { get { return (decimal)SENSOR_RMAX_MAX; } }

        /// <summary>
        /// The R0 range of 1000 to 100000 overlaps both the RMIN and RMAX ranges, while those two
        /// do not overlap each other.
        /// </summary>
        public static readonly uint SENSOR_T0_MIN = 10;
        public static readonly uint SENSOR_T0_MAX = 40;
        public static readonly uint SENSOR_R0_MIN = 1000;
        public static readonly uint SENSOR_R0_MAX = 100000;       
        public static decimal SENSOR_T0_MIN_d { get { return (decimal)SENSOR_T0_MIN; } }
        public static decimal SENSOR_T0_MAX_d { get { return (decimal)SENSOR_T0_MAX; } }
        public static decimal SENSOR_R0_MIN_d { get { return (decimal)SENSOR_R0_MIN; } }
        public static decimal SENSOR_R0_MAX_d { get { return (decimal)SENSOR_R0_MAX; } }

        /// <summary>
        /// Declared directly as decimal, so no conversion twin exists.
        /// </summary>
        public static readonly decimal SENSOR_BETA_MIN = 100;
        public static readonly decimal SENSOR_BETA_MAX = 10000;

        /// <summary>
        /// With a step of 10, the range 10 to 500 allows (500 - 10) / 10 + 1 = 50 values.
        /// </summary>
        public static readonly uint QUICKSHIFT_CUTOFF_DELAY_MIN = 10;        
        public static readonly uint QUICKSHIFT_CUTOFF_DELAY_STEP = 10;
        public static readonly uint QUICKSHIFT_CUTOFF_DELAY_MAX = 500;
        public static decimal QUICKSHIFT_CUTOFF_DELAY_MIN_d { get { return (decimal)QUICKSHIFT_CUTOFF_DELAY_MIN; } }
        public static decimal QUICKSHIFT_CUTOFF_DELAY_STEP_d { get { return (decimal)QUICKSHIFT_CUTOFF_DELAY_STEP; } }
        public static decimal QUICKSHIFT_CUTOFF_DELAY_MAX_d { get { return (decimal)QUICKSHIFT_CUTOFF_DELAY_MAX; } }

        /// <summary>
        /// The float-to-decimal casts keep about seven significant digits, so 0.1f becomes 0.1m
        /// rather than the float's longer binary value.
        /// </summary>
        public static readonly float QUICKSHIFT_TIMINGCTRL_TIMING_MIN = 0.0f;
        public static readonly float QUICKSHIFT_TIMINGCTRL_TIMING_STEP = 0.1f;
        public static readonly float QUICKSHIFT_TIMINGCTRL_TIMING_MAX = 30.0f;
        public static decimal QUICKSHIFT_TIMINGCTRL_TIMING_MIN_d { get { return (decimal)QUICKSHIFT_TIMINGCTRL_TIMING_MIN; } }
        public static decimal QUICKSHIFT_TIMINGCTRL_TIMING_STEP_d { get { return (decimal)QUICKSHIFT_TIMINGCTRL_TIMING_STEP; } }
        public static decimal QUICKSHIFT_TIMINGCTRL_TIMING_MAX_d { get { return (decimal)QUICKSHIFT_TIMINGCTRL_TIMING_MAX; } }

        /// <summary>
        /// 20 to 20000 in steps of 10 gives (20000 - 20) / 10 + 1 = 1999 values.
        /// </summary>
        public static readonly uint QUICKSHIFT_TIMINGCTRL_RESTORE_MIN = 20;
        public static readonly uint QUICKSHIFT_TIMINGCTRL_RESTORE_STEP = 10;
        public static readonly uint QUICKSHIFT_TIMINGCTRL_RESTORE_MAX = 20000;
        public static decimal QUICKSHIFT_TIMINGCTRL_RESTORE_MIN_d { get { return (decimal)QUICKSHIFT_TIMINGCTRL_RESTORE_MIN; } }
        public static decimal QUICKSHIFT_TIMINGCTRL_RESTORE_STEP_d { get { return (decimal)QUICKSHIFT_TIMINGCTRL_RESTORE_STEP; } }
        public static decimal QUICKSHIFT_TIMINGCTRL_RESTORE_MAX_d { get { return (decimal)QUICKSHIFT_TIMINGCTRL_RESTORE_MAX; } }

        /// <summary>
        /// Get-only properties returning literals instead of readonly fields; each read returns 1,
        /// 1 and 10 respectively.
        /// </summary>
        public static uint QUICKSHIFT_PIEZOSENSE_MIN { get { return 1; } }
        public static uint QUICKSHIFT_PIEZOSENSE_STEP { get { return 1; } }
        public static uint QUICKSHIFT_PIEZOSENSE_MAX { get { return 10; } }
        public static decimal QUICKSHIFT_PIEZOSENSE_MIN_d { get { return (decimal)QUICKSHIFT_PIEZOSENSE_MIN; } }
        public static decimal QUICKSHIFT_PIEZOSENSE_STEP_d { get { return (decimal)QUICKSHIFT_PIEZOSENSE_STEP; } }
        public static decimal QUICKSHIFT_PIEZOSENSE_MAX_d { get { return (decimal)QUICKSHIFT_PIEZOSENSE_MAX; } }

        /// <summary>
        /// The uint field captures App.RPM_LIMIT_MAX when Defines is initialised, while the _d
        /// property below reads App.RPM_LIMIT_MAX itself on each access.
        /// </summary>
        public static readonly uint SHIFTLIGHT_RPM_MIN = 500;
        public static readonly uint SHIFTLIGHT_RPM_MAX = App.RPM_LIMIT_MAX;
        public static decimal SHIFTLIGHT_RPM_MIN_d { get { return (decimal)SHIFTLIGHT_RPM_MIN; } }
        public static decimal SHIFTLIGHT_RPM_MAX_d { get { return (decimal)App.RPM_LIMIT_MAX; } }

        /// <summary>
        /// The minimum and step are ushort while the maximum is uint; the _d twins bring all three
        /// to decimal.
        /// </summary>
        public static readonly ushort LAUNCHCTRL_RPM_MIN = 500;
        public static readonly ushort LAUNCHCTRL_RPM_STEP = 100;
        public static readonly uint LAUNCHCTRL_RPM_MAX = App.RPM_LIMIT_MAX;
        public static decimal LAUNCHCTRL_RPM_MIN_d { get { return (decimal)LAUNCHCTRL_RPM_MIN; } }
        public static decimal LAUNCHCTRL_RPM_STEP_d { get { return (decimal)LAUNCHCTRL_RPM_STEP; } }
        public static decimal LAUNCHCTRL_RPM_MAX_d { get { return (decimal)App.RPM_LIMIT_MAX; } }

        /// <summary>
        /// Cast from float literals; with the seven-digit conversion these come out as 0.1m, 0.1m
        /// and 10m.
        /// </summary>
        public static readonly decimal LAUNCHCTRL_TIMING_MIN = (decimal)0.1f;
        public static readonly decimal LAUNCHCTRL_TIMING_STEP = (decimal)0.1f;
        public static readonly decimal LAUNCHCTRL_TIMING_MAX = (decimal)10.0f;

        /// <summary>
        /// Same 20 to 20000 range and step of 10 as the quickshift timing restore bounds.
        /// </summary>
        public static readonly uint LAUNCHCTRL_RESTORE_MIN = 20;
        public static readonly uint LAUNCHCTRL_RESTORE_STEP = 10;
        public static readonly uint LAUNCHCTRL_RESTORE_MAX = 20000;
        public static decimal LAUNCHCTRL_RESTORE_MIN_d { get { return (decimal)LAUNCHCTRL_RESTORE_MIN; } }
        public static decimal LAUNCHCTRL_RESTORE_STEP_d { get { return (decimal)LAUNCHCTRL_RESTORE_STEP; } }
        public static decimal LAUNCHCTRL_RESTORE_MAX_d { get { return (decimal)LAUNCHCTRL_RESTORE_MAX; } }

        /// <summary>
        /// A 1 to 100 range in steps of 1, giving 100 values.
        /// </summary>
        public static readonly uint LAUNCHCTRL_PERCENT_MIN = 1;
        public static readonly uint LAUNCHCTRL_PERCENT_STEP = 1;
        public static readonly uint LAUNCHCTRL_PERCENT_MAX = 100;
        public static decimal LAUNCHCTRL_PERCENT_MIN_d { get { return (decimal)LAUNCHCTRL_PERCENT_MIN; } }
        public static decimal LAUNCHCTRL_PERCENT_STEP_d { get { return (decimal)LAUNCHCTRL_PERCENT_STEP; } }
        public static decimal LAUNCHCTRL_PERCENT_MAX_d { get { return (decimal)LAUNCHCTRL_PERCENT_MAX; } }
    }
}
