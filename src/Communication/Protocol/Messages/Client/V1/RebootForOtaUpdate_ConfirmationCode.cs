/*
 * Sends the fixed two-character ASCII text "42" as its whole payload; the constructor takes no
 * input.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class RebootForOtaUpdate_ConfirmationCode : ClientMessage {

        public RebootForOtaUpdate_ConfirmationCode() : base() {
            Data = Encoding.ASCII.GetBytes("42");
        }

    }
}
