/*
 * One timing map point. Alongside its own id, RPM and timing, it repeats the map id and the map's
 * fixed value. The two decimal fields are parsed with App.FLOAT_FORMAT_2, so their text must match
 * that format provider. The integer fields use the default parse.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_TimingPoint : ServerMessage
{
    public uint MapId { get; }
    public decimal FixedValue { get; }
    public uint PointId { get; }
    public uint RPM { get; }
    public decimal Timing { get; }

    public ShowMapMessage_TimingPoint(string[] p)
    {
        MapId = uint.Parse(p[1]);
        FixedValue = decimal.Parse(p[2], App.FLOAT_FORMAT_2);
        PointId = uint.Parse(p[3]);
        RPM = uint.Parse(p[4]);
        Timing = decimal.Parse(p[5], App.FLOAT_FORMAT_2);
    }

    public ShowMapMessage_TimingPoint(uint mapId, decimal fixedValue, uint pointId, uint rpm, decimal timing)
    {
        MapId = mapId;
        FixedValue = fixedValue;
        PointId = pointId;
        RPM = rpm;
        Timing = timing;
    }
}
