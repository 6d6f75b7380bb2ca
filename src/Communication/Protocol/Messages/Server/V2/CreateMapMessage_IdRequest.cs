using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    /// <summary>
    /// Received from the device, when it asks for an ID for the map we're about to send
    /// </summary>
    public class CreateMapMessage_IdRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {      
        /// <summary>
        /// The version 2 request carries no range, so the fields in the message are not read.
        /// </summary>
        public CreateMapMessage_IdRequest(string[] p) { }
        public CreateMapMessage_IdRequest() { }
    }
}
