/*
 * Sends "e;" followed by ClientApi.MapTypeToString for the type, joining the V1
 * DeleteMapsMessage_Start and _MapType payloads into one.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models.Maps;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class DeleteAllMapsMessage : ClientMessage
    {
        public DeleteAllMapsMessage(MapType type) : base()
        {
            this.Data = Encoding.ASCII.GetBytes("e;" + ClientApi.MapTypeToString(type));
        }
    }
}
