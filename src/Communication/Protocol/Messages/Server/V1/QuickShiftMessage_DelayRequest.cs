/*
 * Min is fixed at 0 in both constructors, and Max comes from field 1 or the int argument; for
 * example, a field 1 of "300" gives the range 0 to 300.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class QuickShiftMessage_DelayRequest : ServerMessage
    {
        public QuickShiftMessage_DelayRequest(string[] p) {
            Min = 0;
            Max = int.Parse(p[1]);
        }
        public QuickShiftMessage_DelayRequest(int max) {
            Min = 0;
            Max = max;
        }

        public int Min { get; }
        public int Max { get; }
    }
}
