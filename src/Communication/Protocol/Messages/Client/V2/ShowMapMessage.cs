/*
 * Sends "s;" plus the map id and keeps the raw id as FullId for code that later reads this
 * message.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class ShowMapMessage : ClientMessage
    {
        public readonly string FullId;

        public ShowMapMessage(string fullId) : base()
        {
            FullId = fullId;
            this.Data = Encoding.ASCII.GetBytes("s;" + fullId);
        }

    }
}
