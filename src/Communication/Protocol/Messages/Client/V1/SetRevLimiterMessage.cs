/*
 * Client messages for the V1 rev limiter. "r" switches it on and "v" switches it off, one byte
 * each. The limit is set through a "c" opener followed by the RPM as bare decimal text.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetRevLimiterOnMessage : ClientMessage {
        public SetRevLimiterOnMessage() : base() {
            Data = Encoding.ASCII.GetBytes("r");
        }
    }

    public class SetRevLimiterOffMessage : ClientMessage {
        public SetRevLimiterOffMessage() : base() {
            Data = Encoding.ASCII.GetBytes("v");
        }
    }

    /// <summary>
    /// Opens the V1 limiter flow; the value follows when the unit asks for it.
    /// </summary>
    public class SetRevLimiterLimitMessage_Start : ClientMessage {
        public SetRevLimiterLimitMessage_Start() : base() {
            Data = Encoding.ASCII.GetBytes("c");
        }
    }

    public class SetRevLimiterLimitMessage_Value : ClientMessage {
        /// <summary>
        /// A limit of 12000 goes out as the five ASCII bytes "12000". A uint never produces a sign,
        /// so no negative value can reach the unit.
        /// </summary>
        public SetRevLimiterLimitMessage_Value(uint rpm) : base() {
            Data = Encoding.ASCII.GetBytes(rpm.ToString());
        }
    }
}
