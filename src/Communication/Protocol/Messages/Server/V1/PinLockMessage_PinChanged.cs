/*
 * Reads an unsigned mask from field 1 if present, and field 0 is ignored; a one-field reply yields
 * a mask of 0.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_PinChanged : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public PinLockMessage_PinChanged(string[] p) {
			LockedFunctionsMask = 0;
            if (p.Length > 1) {
                LockedFunctionsMask = uint.Parse(p[1]);
            }
		}

        public uint LockedFunctionsMask { get; }
    }
}
