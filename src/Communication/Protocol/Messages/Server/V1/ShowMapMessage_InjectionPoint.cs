/*
 * One injection map point: map id, point id, RPM, TPS and injector width. Unlike the timing and
 * power-valve points, parsing starts at p[2], so p[0] and p[1] are not read. TPS and width are
 * parsed as bytes, so text above 255 throws.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_InjectionPoint : ServerMessage
{
    public uint MapId { get; }
    public uint PointId { get; }
    public uint RPM { get; }
    public byte TPS { get; }
    public byte InjectorWidth { get; }

    public ShowMapMessage_InjectionPoint(string[] p)
    {
        MapId = uint.Parse(p[2]);
        PointId = uint.Parse(p[3]);
        RPM = uint.Parse(p[4]);
        TPS = byte.Parse(p[5]);
        InjectorWidth = byte.Parse(p[6]);
    }

    public ShowMapMessage_InjectionPoint(uint mapId, uint pointId, uint rpm, byte tps, byte injectorWidth)
    {
        MapId = mapId;
        PointId = pointId;
        RPM = rpm;
        TPS = tps;
        InjectorWidth = injectorWidth;
    }
}
