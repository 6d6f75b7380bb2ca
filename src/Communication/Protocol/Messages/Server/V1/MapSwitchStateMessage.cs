/*
 * Reads an enabled flag from field 0, then the map ids and switch type only if enough fields
 * follow; the second constructor takes all four values directly.
 */
using System;

using ConnectedDevice.NET.Communication.Protocol;

using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class MapSwitchStateMessage : ServerMessage
    {
        public MapSwitchStateMessage(string[] p) {
            Enabled = int.Parse(p[0]) != 0;
            // Needs at least three fields for both map ids; with only two, field 1 is ignored and
            // both ids stay 0.
            if (p.Length > 2) {
                FirstMapId = uint.Parse(p[1]);
                SecondMapId = uint.Parse(p[2]);
            }
            if (p.Length > 3) {
                SwType = Enum.Parse<SwitchType>(p[3]);
            }
        }
        public MapSwitchStateMessage(bool enabled, uint firstMapId, uint secondMapId, SwitchType switchType) {
            Enabled = enabled;
            FirstMapId = firstMapId;
            SecondMapId = secondMapId;
            SwType = switchType;
        }

        public bool Enabled { get; }
        public uint FirstMapId { get; }
        public uint SecondMapId { get; }
        public SwitchType SwType { get; }
    }
}
