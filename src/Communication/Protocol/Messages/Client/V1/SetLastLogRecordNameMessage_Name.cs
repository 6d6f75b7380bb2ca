/*
 * Sends the record name as raw ASCII; non-ASCII characters become "?" and a null name throws.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class SetLastLogRecordNameMessage_Name : ClientMessage {

        public SetLastLogRecordNameMessage_Name(string name) : base() {
            this.Data = Encoding.ASCII.GetBytes(name);
        }

    }
}
