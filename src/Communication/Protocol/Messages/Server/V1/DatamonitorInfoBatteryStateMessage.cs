/*
 * Maps field 1 to a BatteryState, where "1" gives LOW and "2" gives DEAD; any other value throws
 * nothing and leaves State at the enum's default value.
 */
using ConnectedDevice.NET.Communication.Protocol;

using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoBatteryStateMessage : DatamonitorInfoErrorBaseMessage
    {
        public DatamonitorInfoBatteryStateMessage(string[] p) {
            if (p[1] == "1") {
                State = BatteryState.LOW;
            } else if (p[1] == "2") {
                State = BatteryState.DEAD;
            }
        }

        public BatteryState State { get; }
    }
}
