using ConnectedDevice.NET.Communication.Protocol;
using System.Text;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Opens the V1 flow; the function type follows when the unit asks for it.
    /// </summary>
    public class SetMultiPurposePinFunctionType_Start : ClientMessage {
        public SetMultiPurposePinFunctionType_Start() : base() {
            Data = Encoding.ASCII.GetBytes("y");
        }
    }

    public class SetMultiPurposePinFunctionType_Type : ClientMessage {
        public SetMultiPurposePinFunctionType_Type(MultiPurposePinFunctionType type) : base() {
            Data = Encoding.ASCII.GetBytes(((int)type).ToString());
        }
    }
}
