/*
 * Sends "l;" followed by the map id; a null id leaves just "l;" as payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class LoadMapMessage : ClientMessage
    {
        public LoadMapMessage(string mapId) : base()
        {
            this.Data = Encoding.ASCII.GetBytes("l;" + mapId);
        }
    }
}
