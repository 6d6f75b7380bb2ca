/*
 * Sends the map type as the text from ClientApi.MapTypeToString, with no prefix; V2
 * DeleteAllMapsMessage adds "e;" before it.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models.Maps;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1
{
    public class DeleteMapsMessage_MapType : ClientMessage
    {

        public DeleteMapsMessage_MapType(MapType type) : base()
        {
            this.Data = Encoding.ASCII.GetBytes(ClientApi.MapTypeToString(type));
        }

    }
}
