/*
 * Sends only the letter "t"; V2 SetLastLogRecordNameMessage instead sends "t;" plus the name in a
 * single payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetLastLogRecordNameMessage_Start : ClientMessage {

        public SetLastLogRecordNameMessage_Start() : base() {
            this.Data = Encoding.ASCII.GetBytes("t");
        }

    }
}
