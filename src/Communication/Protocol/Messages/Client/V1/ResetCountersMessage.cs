/*
 * Sends one letter chosen by andRuntime: true gives "n", false gives "b", with nothing else in the
 * payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class ResetCountersMessage : ClientMessage {

        public ResetCountersMessage(bool andRuntime) : base() {
            Data = Encoding.ASCII.GetBytes(andRuntime ? "n" : "b");
        }

    }
}
