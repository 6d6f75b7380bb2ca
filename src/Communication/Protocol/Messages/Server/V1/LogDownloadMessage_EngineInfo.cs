/*
 * Decodes one engine sample within a log download, either from a short three-field form or a full
 * twelve-field form, or builds it from explicit values. The first three readings are always set.
 * The nine sensor readings are nullable and stay null when only the short form arrives.
 */
using ConnectedDevice.NET.Exceptions;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogDownloadMessage_EngineInfo : LogDownloadMessage_Data
    {
	    public LogDownloadMessage_EngineInfo(string[] p) : base()
	    {
		    // Rejects arrays shorter than three with ProtocolException and reports the actual
		    // length in the message, for example "length = 2".
		    if (p.Length < 3)
			    throw new ProtocolException("Received invalid data item (length = " + p.Length.ToString() + ")");

		    Millisecond = uint.Parse(p[0]);
		    RPM = int.Parse(p[1]);
		    // Parsed with App.FLOAT_FORMAT_2, as are the float readings below.
		    TimingAngle = decimal.Parse(p[2], App.FLOAT_FORMAT_2);

            // Any length above three switches to the full form, which reads up to index 11; four
            // to eleven fields therefore throw IndexOutOfRangeException rather than
            // ProtocolException.
            if (p.Length > 3) {
                BoardVin = float.Parse(p[3], App.FLOAT_FORMAT_2);
                SensorTps = uint.Parse(p[4]);
                DcMotorPosition = uint.Parse(p[5]);
                SensorThermocouple = uint.Parse(p[6]);
                GearVolt = uint.Parse(p[7]);
                SensorEngineTemperature = int.Parse(p[8]);
                SensorAirPressure = float.Parse(p[9], App.FLOAT_FORMAT_2);
                SensorLambda = float.Parse(p[10], App.FLOAT_FORMAT_2);
                KnocksCount = uint.Parse(p[11]);
            }
        }
        public LogDownloadMessage_EngineInfo(
            uint millisecond,
            int rpm,
            decimal angle,
            float boardVin,
            uint sensorTps,
            uint dcMotorPosition,
            uint sensorThermocouple,
            uint gearVolt,
            int sensorEngineTemperature,
            float sensorAirPressure,
            float sensorLambda,
            uint knocksCount) : base() {
            // This constructor assigns all twelve values, so none of the nullable readings is
            // null.
            Millisecond = millisecond;
            RPM = rpm;
            TimingAngle = angle;
            BoardVin = boardVin;
            SensorTps = sensorTps;
            DcMotorPosition = dcMotorPosition;
            SensorThermocouple = sensorThermocouple;
            GearVolt = gearVolt;
            SensorEngineTemperature = sensorEngineTemperature;
            SensorAirPressure = sensorAirPressure;
            SensorLambda = sensorLambda;
            KnocksCount = knocksCount;
		}

        public uint Millisecond { get; }
	    public int RPM { get; }
	    public decimal TimingAngle { get; }
	    public float? BoardVin { get; }
		public uint? SensorTps { get; }
	    public uint? DcMotorPosition { get; }
		public uint? SensorThermocouple { get; }
		public uint? GearVolt { get; }
	    public int? SensorEngineTemperature { get; }
	    public float? SensorAirPressure { get; }
		public float? SensorLambda { get; }
	    public uint? KnocksCount { get; }
    }
}
