/*
 * Reads five fields in order: enabled flag, RPM limit, timing, restore duration and percent; the
 * second constructor takes the same values directly.
 */
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LaunchControlConfigurationMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public LaunchControlConfigurationMessage(string[] p) {
            // Parsed numerically, so "00" counts as disabled, unlike the plain string comparison
            // other messages use; non-numeric text throws.
            Enabled = int.Parse(p[0]) != 0;
            // ushort.Parse throws OverflowException above 65535, so a limit of "70000" fails the
            // whole message.
            RpmLimit = ushort.Parse(p[1]);
            Timing = decimal.Parse(p[2], App.FLOAT_FORMAT_2);
            RestoreDuration = uint.Parse(p[3]);
            Percent = uint.Parse(p[4]);
        }
        public LaunchControlConfigurationMessage(
            bool enabled,
            ushort limit,
            decimal timing,
            uint duration,
            uint percent
        ) {
            Enabled = enabled;
            RpmLimit = limit;
            Timing = timing;
            RestoreDuration = duration;
            Percent = percent;
        }

        public bool Enabled { get; }
        public ushort RpmLimit { get; }
        public decimal Timing { get; }
        public uint RestoreDuration { get; }
        public uint Percent { get; }
    }
}
