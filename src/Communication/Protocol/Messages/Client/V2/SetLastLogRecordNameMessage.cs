/*
 * Sends "t;" followed by the name as ASCII; non-ASCII characters become "?" in the payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetLastLogRecordNameMessage : ClientMessage
    {
        public SetLastLogRecordNameMessage(string name) : base()
        {
            this.Data = Encoding.ASCII.GetBytes("t;" + name);
        }
    }
}
