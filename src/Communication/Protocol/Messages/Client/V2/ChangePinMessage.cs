/*
 * Sends "P;" followed by the PIN as ASCII; non-ASCII characters in the PIN become "?".
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    internal class ChangePinMessage : ClientMessage
    {
        public ChangePinMessage(string pin) : base()
        {
            Data = Encoding.ASCII.GetBytes("P;" + pin);
        }
    }
}
