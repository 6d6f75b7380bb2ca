/*
 * Parses three unsigned counters from fields 0, 1 and 2 in order; fewer fields, or a negative or
 * non-numeric value, makes construction throw.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DiagnosticsMessage : ServerMessage
    {
        public DiagnosticsMessage(string[] p) {
            FlashRestores = uint.Parse(p[0]);
            FlashFails = uint.Parse(p[1]);
            LastSwitchoffRpm = uint.Parse(p[2]);
        }

        public uint FlashRestores { get; }
        public uint FlashFails { get; }
        public uint LastSwitchoffRpm { get; }
    }
}
