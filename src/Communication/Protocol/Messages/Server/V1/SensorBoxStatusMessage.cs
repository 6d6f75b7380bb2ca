using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

/// <summary>
/// Sensor box status. A single-field reply only reports the connection flag, and every reading then
/// stays at zero.
/// </summary>
public class SensorBoxStatusMessage : ServerMessage
{
    public bool Connected { get; }
    public float BoardVin { get; }
    public float Tps { get; }
    public float DcCurrent { get; }
    public float Thermocouple { get; }
    public float AirTemperature { get; }
    public float AirPressure { get; }

    public SensorBoxStatusMessage(string[] p) {
        // A non-zero integer counts as connected. A non-integer field throws FormatException.
        Connected = int.Parse(p[0]) != 0;
        // A reply longer than one field is assumed to hold at least seven fields. The readings
        // follow the flag in p[1] to p[6] and are read without any further check.
        if (p.Length > 1) {
            BoardVin = float.Parse(p[1], App.FLOAT_FORMAT_2);
            Tps = float.Parse(p[2], App.FLOAT_FORMAT_2);
            DcCurrent = float.Parse(p[3], App.FLOAT_FORMAT_2);
            Thermocouple = float.Parse(p[4], App.FLOAT_FORMAT_2);
            AirTemperature = float.Parse(p[5], App.FLOAT_FORMAT_2);
            AirPressure = float.Parse(p[6], App.FLOAT_FORMAT_2);
        }
    }

    public SensorBoxStatusMessage(bool connected) {
        Connected = connected;
    }
}
