/*
 * Holds a map id and its limiter RPM, both parsed as uint from p[1] and p[2]. p[0] is ignored.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_TimingSettings : ServerMessage
{
    public uint MapId { get; }
    public uint LimiterRpm { get; }

    public ShowMapMessage_TimingSettings(string[] p) {
        MapId = uint.Parse(p[1]);
        LimiterRpm = uint.Parse(p[2]);
    }

    public ShowMapMessage_TimingSettings(uint mapId, uint limiterRpm) {
        MapId = mapId;
        LimiterRpm = limiterRpm;
    }
}
