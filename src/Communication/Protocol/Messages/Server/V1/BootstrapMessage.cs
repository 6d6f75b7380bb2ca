using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    /// <summary>
    /// Just a message to bootstrap a new app connection, sent from the device right after KeepAlive init.
    /// </summary>
    public class BootstrapMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// Carries no data; it only marks the start of a new connection.
        /// </summary>
        public BootstrapMessage() : base() { }
    }
}
