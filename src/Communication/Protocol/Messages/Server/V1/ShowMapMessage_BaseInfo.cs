/*
 * Decodes a map's base settings: the timing map id, base timing, ignition, map-jump setup and
 * stator parameters. Only p[1] and p[2] are required. Every later field is read only when the
 * array is long enough, and otherwise falls back to a fixed default, so shorter replies still
 * decode.
 */
using System.Linq;
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class ShowMapMessage_BaseInfo : ServerMessage
{
    public uint TimingMapId { get; }
    public decimal BaseTimingValue { get; }
    public TalmeLia.Models.EngineIgnition Ignition { get; }
    public TalmeLia.Models.State.MapJumpConfiguration MapJumpConfig { get; }

    public TalmeLia.Models.EngineIgnition.WorkingMode StatorStrokes { get; }
    public uint StatorPulses { get; }
    public uint StatorMissingPulses { get; }
    public uint StatorTdcPulses { get; }
    public uint StatorSparkAdvancePulses { get; }
    public uint PickupThreshold { get; }
    public uint StartupRevolutions { get; }
    public uint IgnitionDelay { get; }
    public uint IgnitionCoildWd { get; }

    public ShowMapMessage_BaseInfo(string[] p) {
        // p[0] is skipped, and the id sits in the second field.
        TimingMapId = uint.Parse(p[1]);
        BaseTimingValue = decimal.Parse(p[2], App.FLOAT_FORMAT_2);
        // The stator id selects an entry from KNOWN_IGNITIONS by Id. If no entry matches, or the
        // field is absent, Ignition keeps its default value.
        if (p.Length > 3) {
            int statorId = int.Parse(p[3]);
            Ignition = TalmeLia.Models.EngineIgnition.KNOWN_IGNITIONS.FirstOrDefault(s => s.Id == statorId);
        }
        // Map jump needs at least six fields. With exactly five, p[4] is ignored and the jump is
        // disabled.
        MapJumpConfig = p.Length > 5 ? new TalmeLia.Models.State.MapJumpConfiguration() { Enabled = int.Parse(p[4]) != 0, Step = uint.Parse(p[5]) } : new TalmeLia.Models.State.MapJumpConfiguration() { Enabled = false };

        // Strokes, pulses and missing pulses are read together, so a 7- or 8-field reply throws.
        // Without p[6], the defaults are two strokes, 1 pulse and 0 missing.
        if (p.Length > 6) {
            StatorStrokes = (TalmeLia.Models.EngineIgnition.WorkingMode)uint.Parse(p[6]);
            StatorPulses = uint.Parse(p[7]);
            StatorMissingPulses = uint.Parse(p[8]);
        } else {
            StatorStrokes = TalmeLia.Models.EngineIgnition.WorkingMode.TWO_STROKES;
            StatorPulses = 1;
            StatorMissingPulses = 0;
        }
        StatorTdcPulses = p.Length > 9 ? uint.Parse(p[9]) : 0;
        StatorSparkAdvancePulses = p.Length > 10 ? uint.Parse(p[10]) : 0;
        PickupThreshold = p.Length > 11 ? uint.Parse(p[11]) : 0;
        // All three fields p[12] to p[14] are read only when p[14] exists. A 13-field reply keeps
        // 2, 0 and 1500 even though p[12] is present.
        StartupRevolutions = p.Length > 14 ? uint.Parse(p[12]) : 2;
        IgnitionDelay = p.Length > 14 ? uint.Parse(p[13]) : 0;
        IgnitionCoildWd = p.Length > 14 ? uint.Parse(p[14]) : 1500;
    }

    /// <summary>
    /// Unlike the parse fallbacks of 0, this sets TDC pulses to 9 and spark-advance pulses to 6.
    /// PickupThreshold stays 0.
    /// </summary>
    public ShowMapMessage_BaseInfo(uint mapId, decimal fixedValue, TalmeLia.Models.EngineIgnition ign, TalmeLia.Models.State.MapJumpConfiguration mapJump) {
        TimingMapId = mapId;
        BaseTimingValue = fixedValue;
        Ignition = ign;
        MapJumpConfig = mapJump;
        StatorStrokes = TalmeLia.Models.EngineIgnition.WorkingMode.TWO_STROKES;
        StatorPulses = 1;
        StatorMissingPulses = 0;
        StatorTdcPulses = 9;
        StatorSparkAdvancePulses = 6;
        StartupRevolutions = 2;
        IgnitionDelay = 0;
        IgnitionCoildWd = 1500;
    }
}
