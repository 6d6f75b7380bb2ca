// Stand-in for the engine control unit (a device these machines lack): its maps. Timing maps 1-4
// (30 points and a rev limiter each) and power-valve maps 1-2 (10 points each), shown, created,
// loaded and deleted through the map commands.
using System.Globalization;
using System.Text.RegularExpressions;

namespace ControlUnit;

public partial class ControlUnitStandIn
{
    private const int TIMING_MAPS = 4, VALVE_MAPS = 2, TIMING_POINTS = 30, VALVE_POINTS = 10;
    // MapType numbers in the {2;4;3;<type>;...} point requests.
    private const int MAP_TIMING = 0, MAP_POWERVALVE = 3;

    private sealed class TimingMapData
    {
        public uint[] Rpm = new uint[TIMING_POINTS];
        public decimal[] Advance = new decimal[TIMING_POINTS];
        public uint Limiter;
    }

    private sealed class ValveMapData
    {
        public uint[] Rpm = new uint[VALVE_POINTS];
        public int[] Aperture = new int[VALVE_POINTS];
    }

    private static readonly Regex FullIdPattern = new(@"^((TIM|INJ|PJT|PVL)_)?\d+$");

    // Indexed by map id; null is an empty map. Id 0 as active means none.
    private readonly TimingMapData[] timingMaps = new TimingMapData[TIMING_MAPS + 1];
    private readonly ValveMapData[] valveMaps = new ValveMapData[VALVE_MAPS + 1];
    private uint activeTiming = 1, activeValve = 1;

    /// <summary>The demo unit's maps. Its timing map has 20 points: the 10 more that firmware 3.x holds lie on its own curve (1500 rpm, and every 300 rpm from 15300 to 17700).</summary>
    private void InitMaps()
    {
        timingMaps[1] = new TimingMapData
        {
            Rpm = [500, 1000, 1200, 1500, 1800, 2200, 2500, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000,
                11000, 12000, 13000, 14000, 15000, 15300, 15600, 15900, 16200, 16500, 16800, 17100, 17400, 17700, 18000],
            Advance = [18, 17, 17.5m, 17.6m, 17.7m, 15, 14, 12.5m, 12.5m, 12, 11, 10, 9.5m, 9.2m, 8.2m,
                8, 7.6m, 7.3m, 7, 6, 5.9m, 5.8m, 5.7m, 5.6m, 5.5m, 5.4m, 5.3m, 5.2m, 5.1m, 5],
            Limiter = 15000,
        };
        // The demo gives 5 points; the last aperture holds up to 18000 rpm.
        valveMaps[1] = new ValveMapData
        {
            Rpm = [1000, 5000, 7000, 8000, 10000, 11000, 12000, 14000, 16000, 18000],
            Aperture = [20, 30, 50, 40, 20, 20, 20, 20, 20, 20],
        };
    }

    private TimingMapData Timing(uint id) => id >= 1 && id <= TIMING_MAPS ? timingMaps[id] : null;

    private ValveMapData Valve(uint id) => id >= 1 && id <= VALVE_MAPS ? valveMaps[id] : null;

    private static Func<string, bool> TakeMapId(Action<string> use) =>
        t => { bool ok = FullIdPattern.IsMatch(t); if (ok) { use(t); } return ok; };

    /// <summary>"3" or "TIM_3" → ('T', 3), "PVL_1" → ('P', 1), "INJ_1" → ('I', 1), "PJT_1" → ('J', 1).</summary>
    private static (char Kind, uint Id) ParseFullId(string fullId)
    {
        int u = fullId.IndexOf('_');
        uint.TryParse(fullId[(u + 1)..], NumberStyles.None, CultureInfo.InvariantCulture, out uint id);
        return (u < 0 ? "TIM" : fullId[..u]) switch
        {
            "TIM" => ('T', id),
            "PVL" => ('P', id),
            "INJ" => ('I', id),
            "PJT" => ('J', id),
            _ => ('?', id),
        };
    }

    /// <summary>A timing map: 30 × {1;8;1;id;static;pt;rpm;adv} then {1;8;4;id;limiter}. A power-valve map: 10 × {1;8;9;id;pt;rpm;aperture}. Empty: {1;8;2;id}.</summary>
    private void ShowMap(string fullId)
    {
        var (kind, id) = ParseFullId(fullId);
        if (kind == 'T' && Timing(id) is { } t)
        {
            for (int i = 0; i < TIMING_POINTS; i++) { Send(1, 8, 1, id, staticTiming, i + 1, t.Rpm[i], t.Advance[i]); }
            Send(1, 8, 4, id, t.Limiter);
        }
        else if (kind == 'P' && Valve(id) is { } v)
        {
            for (int i = 0; i < VALVE_POINTS; i++) { Send(1, 8, 9, id, i + 1, v.Rpm[i], v.Aperture[i]); }
        }
        else { Send(1, 8, 2, id); }
    }

    /// <summary>
    /// Asks for the map's values and stores them when all have come, answering {1;4;4}. A timing
    /// map asks the fixed advance ({1;4;1;min;max}), then X and Y of each point
    /// ({2;4;3;0;id;pt;0|1;min;max}), then the limiter ({1;4;6;id;min;max}); a power-valve map asks
    /// X and Y of each point ({2;4;3;3;...}). Other map types or ids: {1;4;5;id} (aborted).
    /// </summary>
    private void CreateMap(string fullId)
    {
        var (kind, id) = ParseFullId(fullId);
        var questions = new List<(string, Func<string, bool>)>();
        if (kind == 'T' && id >= 1 && id <= TIMING_MAPS)
        {
            var map = new TimingMapData();
            questions.Add((Frame(1, 4, 1, 1, 50), TakeDec(v => staticTiming = v)));
            for (int i = 0; i < TIMING_POINTS; i++)
            {
                int at = i;
                questions.Add((Frame(2, 4, 3, MAP_TIMING, id, i + 1, 0, 0, 18000), TakeUInt(v => map.Rpm[at] = v)));
                questions.Add((Frame(2, 4, 3, MAP_TIMING, id, i + 1, 1, 0, 50), TakeDec(v => map.Advance[at] = v)));
            }
            questions.Add((Frame(1, 4, 6, id, 0, 18000), TakeUInt(v => map.Limiter = v)));
            Ask(() => { timingMaps[id] = map; AddEvent($"timing map {id} written"); Send(1, 4, 4); }, questions.ToArray());
        }
        else if (kind == 'P' && id >= 1 && id <= VALVE_MAPS)
        {
            var map = new ValveMapData();
            for (int i = 0; i < VALVE_POINTS; i++)
            {
                int at = i;
                questions.Add((Frame(2, 4, 3, MAP_POWERVALVE, id, i + 1, 0, 0, 18000), TakeUInt(v => map.Rpm[at] = v)));
                questions.Add((Frame(2, 4, 3, MAP_POWERVALVE, id, i + 1, 1, 0, 100), TakeInt(v => map.Aperture[at] = v)));
            }
            Ask(() => { valveMaps[id] = map; AddEvent($"power-valve map {id} written"); Send(1, 4, 4); }, questions.ToArray());
        }
        else { Send(1, 4, 5, id); }
    }

    /// <summary>Makes the map active: {1;9;1;id}; an empty or unknown map stays inactive: {1;9;2;id}.
    /// Power-valve map 0 unloads the active one.</summary>
    private void LoadMap(string fullId)
    {
        var (kind, id) = ParseFullId(fullId);
        if (kind == 'T' && Timing(id) != null) { activeTiming = id; }
        else if (kind == 'P' && (id == 0 || Valve(id) != null)) { activeValve = id; }
        else { Send(1, 9, 2, id); return; }
        AddEvent($"map {fullId} loaded");
        Send(1, 9, 1, id);
    }

    /// <summary>Empties the map ({1;6;1}); an active map that is deleted leaves none active.</summary>
    private void DeleteMap(string fullId)
    {
        var (kind, id) = ParseFullId(fullId);
        if (kind == 'T' && Timing(id) != null)
        {
            timingMaps[id] = null;
            if (activeTiming == id) { activeTiming = 0; }
        }
        else if (kind == 'P' && Valve(id) != null)
        {
            valveMaps[id] = null;
            if (activeValve == id) { activeValve = 0; }
        }
        AddEvent($"map {fullId} deleted");
        Send(1, 6, 1);
    }

    /// <summary>TIM or PVL: empties every map of that type ({1;5;1}).</summary>
    private void DeleteAllMaps(string type)
    {
        if (type == "TIM") { Array.Clear(timingMaps); activeTiming = 0; }
        else if (type == "PVL") { Array.Clear(valveMaps); activeValve = 0; }
        else if (type != "INJ" && type != "PJT") { throw new FormatException(); } // this unit has none of those
        AddEvent($"all {type} maps deleted");
        Send(1, 5, 1);
    }

    /// <summary>Advance of the active timing map at rpm (linear between points, to 0.1°); the static timing without one.</summary>
    private decimal TimingAt(int rpm) =>
        Timing(activeTiming) is { } map ? Math.Round(Interpolate(map.Rpm, map.Advance, rpm), 1) : staticTiming;

    /// <summary>Aperture (%) of the power valve at rpm: the map for servo and DC valves, the threshold for a solenoid.</summary>
    private int ApertureAt(int rpm)
    {
        if (!valveEnabled) { return 0; }
        int aperture = valveType == 3
            ? (rpm >= valveThreshold ? 100 : 0)
            : Valve(activeValve) is { } map ? (int)Math.Round(Interpolate(map.Rpm, map.Aperture.Select(a => (decimal)a).ToArray(), rpm)) : 0;
        return valveInverted ? 100 - aperture : aperture;
    }

    /// <summary>Linear between points in rising rpm order; held flat outside them.</summary>
    private static decimal Interpolate(uint[] x, decimal[] y, int at)
    {
        if (at <= x[0]) { return y[0]; }
        for (int i = 1; i < x.Length; i++)
        {
            // Reached only with x[i-1] < at <= x[i], so the span is never 0.
            if (at <= x[i]) { return y[i - 1] + (y[i] - y[i - 1]) * (at - x[i - 1]) / (x[i] - x[i - 1]); }
        }
        return y[^1];
    }
}
