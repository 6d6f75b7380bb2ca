/*
 * One power-valve map point, read from p[1] to p[4]: map id, point id, RPM and an int aperture.
 * The aperture may be negative, while the ids and RPM must be non-negative.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_PowervalvePoint : ServerMessage
{
    public uint MapId { get; }
    public uint PointId { get; }
    public uint RPM { get; }
    public int Aperture { get; }

    public ShowMapMessage_PowervalvePoint(string[] p)
    {
        MapId = uint.Parse(p[1]);
        PointId = uint.Parse(p[2]);
        RPM = uint.Parse(p[3]);
        Aperture = int.Parse(p[4]);
    }

    public ShowMapMessage_PowervalvePoint(uint mapId, uint pointId, uint rpm, int aperture)
    {
        MapId = mapId;
        PointId = pointId;
        RPM = rpm;
        Aperture = aperture;
    }
}
