/*
 * Optionally carries the ClientMessage it was built with; the parameterless primary constructor
 * leaves LockedMessage null.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PinLockMessage_PinRequest() : ServerMessage()
    {
		public PinLockMessage_PinRequest(ClientMessage lockedMessage) : this() {
			LockedMessage = lockedMessage;
		}

        public ClientMessage? LockedMessage { get; }
    }
}
