/*
 * Reads four fields in order: shift-light flag, its unsigned threshold, knock flag and tach-out
 * flag; each flag is true for any text other than "0".
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class OutputsConfigurationMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
	{
		public OutputsConfigurationMessage(string[] p)
        {
            ShiftLightEnabled = p[0] != "0";
            // uint.Parse throws on negative or non-numeric text, so a malformed threshold aborts
            // the whole message.
            ShiftLightThreshold = uint.Parse(p[1]);

            KnockEnabled = p[2] != "0";

            TachOutEnabled = p[3] != "0";
        }
        public OutputsConfigurationMessage(bool shiftLight, uint shiftLightRpm, bool knock, bool tach)
        {
            ShiftLightEnabled = shiftLight;
            ShiftLightThreshold = shiftLightRpm;

            KnockEnabled = knock;

            TachOutEnabled = tach;
        }

        public bool ShiftLightEnabled { get; }
        public uint ShiftLightThreshold { get; }

        public bool KnockEnabled { get; }

        public bool TachOutEnabled { get; }
    }
}
