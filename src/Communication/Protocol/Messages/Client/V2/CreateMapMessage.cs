/*
 * Sends "m;" followed by the map id; a null id adds nothing after the semicolon.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class CreateMapMessage : ClientMessage
    {
        public CreateMapMessage(string mapId) : base()
        {
            this.Data = Encoding.ASCII.GetBytes("m;" + mapId);
        }
    }
}
