/*
 * Sends the second map number as plain unsigned decimal text; V2 EnableMapSwitchMessage sends both
 * maps together.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class EnableMapSwitchMessage_Map2 : ClientMessage {

        public EnableMapSwitchMessage_Map2(uint map) : base() {
            this.Data = Encoding.ASCII.GetBytes(map.ToString());
        }

    }
}
