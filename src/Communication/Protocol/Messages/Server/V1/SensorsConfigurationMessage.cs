/*
 * Decodes the sensor setup reply into air-pressure, knock, temperature, thermocouple and lambda
 * settings, or builds the same object from given values. Fields p[0] to p[16] are required and
 * read by position, so a shorter array throws. Each enable flag is true for any text other than
 * "0". Fields p[17] to p[19] are optional trailing values, read only when the array is long
 * enough, and otherwise left at false or 0.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SensorsConfigurationMessage : ServerMessage
{
    public bool AirPressureEnabled { get; }
    public float AirConv { get; }
    public float AirScaleMin { get; }
    public float AirScaleMax { get; }
    public float AirOffset { get; }
    public bool KnockEnabled { get; }
    public uint KnockSensitivity { get; }
    public uint KnockWindow { get; }
    public bool TempEnabled { get; }
    public int TMin { get; }
    public int TMax { get; }
    public int RMin { get; }
    public int RMax { get; }
    public int T0 { get; }
    public int R0 { get; }
    public float Beta { get; }
    public int TempWarn { get; }
    public bool ThermoEnabled { get; }
    public int ThermoWarn { get; }
    public bool LambdaEnabled { get; }

    public SensorsConfigurationMessage(string[] p)
    {
        AirPressureEnabled = p[0] != "0";
        // An unparsable conversion factor falls back to 1 instead of throwing, unlike every other
        // numeric field in this constructor.
        AirConv = float.TryParse(p[1], App.FLOAT_FORMAT_2, out var conv) ? conv : 1f;
        AirScaleMin = float.Parse(p[2], App.FLOAT_FORMAT_2);
        AirScaleMax = float.Parse(p[3], App.FLOAT_FORMAT_2);
        AirOffset = float.Parse(p[4], App.FLOAT_FORMAT_2);
        KnockEnabled = p[5] != "0";
        KnockSensitivity = uint.Parse(p[6]);
        TempEnabled = p[7] != "0";
        TMin = int.Parse(p[8]);
        TMax = int.Parse(p[9]);
        RMin = int.Parse(p[10]);
        RMax = int.Parse(p[11]);
        T0 = int.Parse(p[12]);
        R0 = int.Parse(p[13]);
        TempWarn = int.Parse(p[14]);
        ThermoEnabled = p[15] != "0";
        ThermoWarn = int.Parse(p[16]);
        // Each optional field has its own length check. For example, an 18-field reply sets
        // LambdaEnabled but leaves Beta at 0 and KnockWindow at 0.
        if (p.Length > 17)
            LambdaEnabled = p[17] != "0";
        if (p.Length > 18)
            Beta = float.Parse(p[18], App.FLOAT_FORMAT_2);
        if (p.Length > 19)
            KnockWindow = uint.Parse(p[19]);
    }

    /// <summary>
    /// The parameter order differs from the field order in the reply: knockWindow comes right after
    /// knockSensitivity, and beta comes before t0.
    /// </summary>
    public SensorsConfigurationMessage(bool airPressureEnabled, float airConv, float airScaleMin, float airScaleMax,
                                       float airOffset, bool knockEnabled, uint knockSensitivity, uint knockWindow, bool tempEnabled,
                                       int tMin, int tMax, int rMin, int rMax, float beta, int t0, int r0, int tempWarn,
                                       bool thermoEnabled, int thermoWarn, bool lamdaEnabled)
    {
        AirPressureEnabled = airPressureEnabled;
        AirConv = airConv;
        AirScaleMin = airScaleMin;
        AirScaleMax = airScaleMax;
        AirOffset = airOffset;
        KnockEnabled = knockEnabled;
        KnockSensitivity = knockSensitivity;
        KnockWindow = knockWindow;
        TempEnabled = tempEnabled;
        TMin = tMin;
        TMax = tMax;
        RMin = rMin;
        RMax = rMax;
        Beta = beta;
        T0 = t0;
        R0 = r0;
        TempWarn = tempWarn;
        ThermoEnabled = thermoEnabled;
        ThermoWarn = thermoWarn;
        LambdaEnabled = lamdaEnabled;
    }
}
