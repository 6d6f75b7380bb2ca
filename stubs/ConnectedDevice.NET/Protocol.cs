// Stand-in for the ConnectedDevice.NET library (not served by any registry): the message types and
// the parser interface that the program's protocol code builds on. Written from the program's callers.
using ConnectedDevice.NET.Models;

namespace ConnectedDevice.NET.Communication.Protocol
{
    /// <summary>A message sent to the device; Data holds the bytes written as they are.</summary>
    public class ClientMessage
    {
        public byte[] Data { get; set; }
    }

    /// <summary>A message received from the device; Data holds the bytes it was parsed from.</summary>
    public class ServerMessage
    {
        public byte[] Data { get; set; }
    }

    /// <summary>Turns one received chunk into a message (or null when the chunk holds none).</summary>
    public interface IMessageParser
    {
        ServerMessage Parse(RemoteDevice sender, byte[] data);
    }
}
