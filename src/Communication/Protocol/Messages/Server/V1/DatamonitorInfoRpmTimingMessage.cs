/*
 * Reads up to three optional readings based on array length: two fields give Rpm, three add
 * TimingAngle, and four add Milliseconds; any absent reading stays zero.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoRpmTimingMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public DatamonitorInfoRpmTimingMessage(string[] p) {
            if (p.Length >= 2) {
                Rpm = int.Parse(p[1]);
            }
            if (p.Length >= 3) {
                TimingAngle = decimal.Parse(p[2], App.FLOAT_FORMAT_2);
            }
            if (p.Length >= 4) {
                Milliseconds = uint.Parse(p[3]);
            }
        }
        public DatamonitorInfoRpmTimingMessage(int rpm, decimal timingAngle) {
            Rpm = rpm;
            TimingAngle = timingAngle;
        }

        public int Rpm { get; }
        /// <summary>
        /// Truncates Rpm to a multiple of ten by integer division; for example, 1237 / 10 = 123,
        /// and 123 * 10 = 1230.
        /// </summary>
        public int RpmRound10 => Rpm / 10 * 10;
        public decimal TimingAngle { get; }
        public uint Milliseconds { get; }
    }
}
