/*
 * Unlike the Datamonitor info messages, reads its state from field 0: "0" gives OFF, "1" gives ON,
 * and any other value throws ProtocolException; a second field, if any, is ignored.
 */
using ConnectedDevice.NET.Exceptions;

using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorStateMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public DatamonitorStateMessage(string[] p) {
            if (p[0] == "0") {
                State = DatamonitorState.OFF;
            } else if (p[0] == "1") {
                State = DatamonitorState.ON;
            } else {
                throw new ProtocolException("Invalid Datamonitor state");
            }
        }

        public DatamonitorState State { get; }
    }
}
