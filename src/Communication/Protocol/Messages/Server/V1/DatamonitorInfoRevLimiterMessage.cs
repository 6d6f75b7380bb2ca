/*
 * Converts field 1 into a RevLimiterState, with "0" meaning IDLE and "1" ACTIVE; any other text,
 * such as "2", throws ProtocolException, while the state-taking constructor skips parsing and
 * never fails.
 */
using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Exceptions;

using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoRevLimiterMessage : ServerMessage
    {
        public DatamonitorInfoRevLimiterMessage(string[] p) {
            if (p[1] == "0") {
                State = RevLimiterState.IDLE;
            } else if (p[1] == "1") {
                State = RevLimiterState.ACTIVE;
            } else {
                throw new ProtocolException("Invalid RevLimiter state");
            }
        }
        public DatamonitorInfoRevLimiterMessage(RevLimiterState state) {
            State = state;
        }

        public RevLimiterState State { get; }
    }
}
