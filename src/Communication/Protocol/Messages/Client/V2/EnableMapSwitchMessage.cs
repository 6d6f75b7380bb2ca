/*
 * Sends "S;" with both map numbers and a numeric switch type code in one payload.
 */
using ConnectedDevice.NET.Communication.Protocol;
using static TalmeLia.Models.SparkDevice;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class EnableMapSwitchMessage : ClientMessage
    {
        public EnableMapSwitchMessage(uint map1, uint map2, SwitchType type) : base()
        {
            // PUSHBUTTON and any unlisted type give 1, TWOSTATE gives 2; e.g. maps 3 and 5 with
            // TWOSTATE give "S;3;5;2".
            int typeCode = 1;
            if (type == SwitchType.PUSHBUTTON)
                typeCode = 1;
            if (type == SwitchType.TWOSTATE)
                typeCode = 2;
            this.Data = Encoding.ASCII.GetBytes("S;" + map1.ToString() + ";" + map2.ToString()+";"+typeCode.ToString());
        }
    }
}
