/*
 * Sends "F;" followed by the map id; a null id leaves just "F;" as payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class DeleteMapMessage : ClientMessage
    {
        public DeleteMapMessage(string mapId) : base()
        {
            this.Data = Encoding.ASCII.GetBytes("F;" + mapId);
        }
    }
}
