/*
 * Builds the quick-shift settings from a variable-length reply and falls back to Defines constants
 * for whatever the reply omits. Field 1 always gives the cut-off delay. Fields 2 and 3 supply the
 * timing-control values and fields 4 and 5 the sensor settings, and each pair is read only when
 * the array is long enough.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class QuickShiftStateOnMessage : ServerMessage
{
    public TalmeLia.Models.SparkDevice.QuickShiftSensorType SensorType { get; }
    public uint PiezoSensitivity { get; }
    public TalmeLia.Models.SparkDevice.QuickShiftMode Mode { get; }
    public uint CutOffDelay { get; }
    public decimal TimingCtrlDelay { get; }
    public uint TimingCtrlRestoreTime { get; }

    public QuickShiftStateOnMessage(string[] p) {
        CutOffDelay = uint.Parse(p[1]);
        // More than two fields means both field 2 and field 3 are read, so a three-field reply
        // throws IndexOutOfRangeException.
        if (p.Length > 2) {
            TimingCtrlDelay = decimal.Parse(p[2], App.FLOAT_FORMAT_2);
            TimingCtrlRestoreTime = uint.Parse(p[3]);
        } else {
            TimingCtrlDelay = (decimal)Defines.QUICKSHIFT_TIMINGCTRL_TIMING_MIN;
            TimingCtrlRestoreTime = Defines.QUICKSHIFT_TIMINGCTRL_RESTORE_MIN;
        }
        // Mode is derived and never read from the reply: any delay above zero gives timing control,
        // otherwise cut-off. For example, a delay of 0.50 gives timing control and 0 gives cut-off.
        Mode = TimingCtrlDelay > 0 ? TalmeLia.Models.SparkDevice.QuickShiftMode.QUICKSHIFT_MODE_TIMING : TalmeLia.Models.SparkDevice.QuickShiftMode.QUICKSHIFT_MODE_CUTOFF;
        // Likewise needs six fields; with five, field 4 is left unread and the switch-sensor
        // defaults are used.
        if (p.Length > 5) {
            SensorType = (TalmeLia.Models.SparkDevice.QuickShiftSensorType)int.Parse(p[4]);
            PiezoSensitivity = uint.Parse(p[5]);
        } else {
            SensorType = TalmeLia.Models.SparkDevice.QuickShiftSensorType.QUICKSHIFT_TYPE_SWITCH;
            PiezoSensitivity = Defines.QUICKSHIFT_PIEZOSENSE_MAX;
        }
    }

    /// <summary>
    /// SensorType and PiezoSensitivity are not set here and keep their type defaults.
    /// </summary>
    public QuickShiftStateOnMessage(uint cutOffDelay, decimal ctrlDelay, uint restore) {
        CutOffDelay = cutOffDelay;
        TimingCtrlDelay = ctrlDelay;
        TimingCtrlRestoreTime = restore;
        Mode = TimingCtrlDelay > 0 ? TalmeLia.Models.SparkDevice.QuickShiftMode.QUICKSHIFT_MODE_TIMING : TalmeLia.Models.SparkDevice.QuickShiftMode.QUICKSHIFT_MODE_CUTOFF;
    }
}
