/*
 * Sends "h;" followed by the advance formatted with App.FLOAT_FORMAT_2, joining the V1 start and
 * value payloads into one.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class ChangeFixedAdvanceMessage : ClientMessage
    {
        public ChangeFixedAdvanceMessage(decimal adv) : base()
        {
            Data = Encoding.ASCII.GetBytes("h;"+adv.ToString(App.FLOAT_FORMAT_2));
        }
    }
}
