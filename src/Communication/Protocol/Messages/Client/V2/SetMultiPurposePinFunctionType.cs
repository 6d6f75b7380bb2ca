/*
 * Sends "y;" followed by the enum member's integer value, not its name; e.g. a member with value 2
 * gives "y;2".
 */
using ConnectedDevice.NET.Communication.Protocol;
using static TalmeLia.Models.SparkDevice;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetMultiPurposePinFunctionType : ClientMessage
    {
        public SetMultiPurposePinFunctionType(MultiPurposePinFunctionType type) : base()
        {
            string typeCode = ((int)type).ToString();
            Data = Encoding.ASCII.GetBytes("y;" + typeCode);
        }
    }
}
