/*
 * Sends only the letter "F"; the V2 DeleteMapMessage joins this letter and the map id.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class DeleteMapMessage_Start : ClientMessage {

        public DeleteMapMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("F");
        }

    }
}
