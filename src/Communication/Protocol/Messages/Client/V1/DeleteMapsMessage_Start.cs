/*
 * Sends only the letter "e"; V2 DeleteAllMapsMessage sends "e;" followed by the map type text in
 * one payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models.Maps;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class DeleteMapsMessage_Start : ClientMessage {

        public DeleteMapsMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("e");
        }

    }
}
