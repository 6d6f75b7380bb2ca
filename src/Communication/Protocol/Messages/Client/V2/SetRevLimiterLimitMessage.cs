/*
 * Sends "c;" followed by the int RPM; a negative value is sent with its minus sign.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetRevLimiterLimitMessage : ClientMessage
    {

        public SetRevLimiterLimitMessage(int rpm) : base()
        {
            this.Data = Encoding.ASCII.GetBytes("c;" + rpm.ToString());
        }

    }
}
