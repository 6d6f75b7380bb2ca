/*
 * Turns field 1 into an EngineState, with "0" as OFF and "1" as ON, and throws ProtocolException
 * for anything else; the second constructor takes a known state directly without parsing.
 */
using ConnectedDevice.NET.Exceptions;

using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoEngineStateMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public DatamonitorInfoEngineStateMessage(string[] p) {
            if (p[1] == "0") {
                State = EngineState.OFF;
            } else if (p[1] == "1") {
                State = EngineState.ON;
            } else {
                throw new ProtocolException("Invalid Engine state");
            }
        }

        public DatamonitorInfoEngineStateMessage(EngineState state) {
            State = state;
        }

        public EngineState State { get; }
    }
}
