/*
 * Internal command sending only the letter "U", the same single letter that
 * GetCurrentMapSwitchStateMessage sends as its payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    internal class RebootForOtaUpdate_Start : ClientMessage {

        public RebootForOtaUpdate_Start() : base() {
            Data = Encoding.ASCII.GetBytes("U");
        }

    }
}
