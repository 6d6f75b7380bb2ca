// Stand-in for the engine control unit (a device these machines lack): the engine it runs (a
// simple lap model), its sensors and counters, the datamonitor stream, the data logger with its
// stored sessions, the self-test and the system log.
using System.Diagnostics;
using System.Globalization;

namespace ControlUnit;

public partial class ControlUnitStandIn
{
    private const int TICK_MS = 150;
    private const int MAX_SESSIONS = 16, MAX_SESSION_LINES = 20000, MAX_EVENTS = 40;

    private readonly Stopwatch clock = Stopwatch.StartNew();
    private Timer timer;
    private long ticks;
    private double lastTick;

    private bool datamonitor, engineRunning, limiterActive, overTemperature;
    private double engineStart;                    // clock seconds at the last engine start
    private double offAt, temperatureAtOff = 25;   // for the cooling after a switch-off

    // Counters (a unit with some history)
    private int temperatureAlarms, outputTimeouts, startups = 41, maxRpm = 12650;
    private double runtimeSeconds = 18 * 3600 + 754;
    private readonly int flashRestores = 0, flashFails = 0; // no command changes the flash history
    private int lastSwitchOffRpm = 1450;
    private uint knocks;

    // Data logger
    private sealed class LogSession
    {
        public string Name;
        public uint DurationMs;
        public readonly List<string> Lines = [];   // "2;mapId" and "1;..." records; the name line is sent at download
    }

    private readonly List<LogSession> sessions = [];
    private LogSession recording;
    private double recordingStart;
    private uint recordingMap;
    private string nextLogName;

    private readonly Queue<string> events = new();

    /// <summary>What the unit reads at one moment.</summary>
    private readonly record struct Reading(int Rpm, decimal Timing, bool Limited, int Gear, int Tps, double Vin,
        int Aperture, int Thermocouple, int Temperature, double AirTemperature, int AirPressure, double Lambda, bool Knock);

    private double Now => clock.Elapsed.TotalSeconds;

    /// <summary>Three recorded sessions, sampled from the engine model with the demo maps.</summary>
    private void InitLogs()
    {
        foreach (var (name, from, seconds) in new[] { ("Warmup", 0.0, 45.0), ("Practice", 300.0, 90.0), ("Race", 900.0, 120.0) })
        {
            var session = new LogSession { Name = name, DurationMs = (uint)(seconds * 1000) };
            session.Lines.Add("2;" + activeTiming);
            for (double t = 0; t <= seconds; t += 0.1) { session.Lines.Add(LogLine((uint)Math.Round(t * 1000), Sample(from + t))); }
            sessions.Add(session);
        }
    }

    // ---- Engine model -----------------------------------------------------------------------

    /// <summary>A 24 s lap: idle, five gears pulled up to 11800 rpm (from 7600 after each shift), then engine braking back to idle.</summary>
    private static (double Rpm, int Gear, int Tps) Lap(double t)
    {
        double x = t % 24;
        if (x < 2) { return (1500, 0, 0); }
        if (x < 17)
        {
            int gear = (int)((x - 2) / 3);
            double u = (x - 2 - gear * 3) / 3, from = gear == 0 ? 1500 : 7600;
            return (from + (11800 - from) * (1 - Math.Pow(1 - u, 1.6)), gear + 1, 100);
        }
        return (11800 - 10300 * (x - 17) / 7, Math.Max(1, 5 - (int)((x - 17) / 1.4)), 0);
    }

    /// <summary>Repeatable noise in [0, 1).</summary>
    private static double Noise(double x)
    {
        double v = Math.Sin(x * 12.9898) * 43758.5453;
        return v - Math.Floor(v);
    }

    /// <summary>The running engine, t seconds after its start, with the unit's current maps and settings.</summary>
    private Reading Sample(double t)
    {
        var (lapRpm, gear, tps) = Lap(t);
        int rpm = (int)(lapRpm + (Noise(t) - 0.5) * 80);
        int limit = revLimiterOn ? (int)(Timing(activeTiming)?.Limiter ?? 0) : 0;
        bool limited = limit > 0 && rpm >= limit;
        if (limited) { rpm = limit - (int)(Noise(t + 1) * 150); }
        double temperature = 25 + 60 * (1 - Math.Exp(-t / 240));
        bool knock = knockEnabled && rpm > 11000 && tps == 100 && Noise(t * 3.7) > 0.995 - knockSensitivity / 10000.0;
        return new Reading(rpm, TimingAt(rpm), limited, gear, tps, 12.6 - rpm / 60000.0, ApertureAt(rpm),
            thermoEnabled ? 180 + rpm * 45 / 1000 + tps : 0, (int)temperature, 25 + (temperature - 25) / 10,
            airEnabled ? 1013 - tps / 10 : 0, 0.86 + 0.12 * (1 - tps / 100.0), knock);
    }

    /// <summary>What the unit reads now: the running engine, or a stopped one cooling down.</summary>
    private Reading Live()
    {
        if (engineRunning) { return Sample(Now - engineStart); }
        double temperature = 25 + (temperatureAtOff - 25) * Math.Exp(-(Now - offAt) / 600);
        return new Reading(0, 0m, false, 0, 0, 12.6, ApertureAt(0), thermoEnabled ? (int)temperature : 0,
            (int)temperature, 25 + (temperature - 25) / 10, airEnabled ? 1013 : 0, 0, false);
    }

    private void StartEngine()
    {
        engineRunning = true;
        engineStart = Now;
        startups++;
        AddEvent("engine started");
    }

    private void StopEngine()
    {
        var reading = Live();
        (lastSwitchOffRpm, temperatureAtOff, offAt) = (reading.Rpm, reading.Temperature, Now);
        engineRunning = false;
        AddEvent("engine stopped at " + reading.Rpm + " rpm");
    }

    /// <summary>o: {1;10;1}, the engine stops ({1;3;0;0} too when the datamonitor is on).</summary>
    private void TurnOffEngine()
    {
        Send(1, 10, 1);
        if (!engineRunning) { return; }
        StopEngine();
        if (datamonitor) { Send(1, 3, 0, 0); }
    }

    // ---- Datamonitor and live values ----------------------------------------------------------

    private void SetDatamonitor(bool on)
    {
        datamonitor = on;
        Send(1, 2, on);
        if (!on) { return; }
        var reading = Live();
        limiterActive = reading.Limited;
        Send(1, 3, 0, engineRunning);
        Send(1, 3, 3, Battery(reading.Vin));
        Send(1, 3, 5, limiterActive);
    }

    private static int Battery(double vin) => vin >= 11.5 ? 0 : vin >= 10.5 ? 1 : 2; // OK, LOW, DEAD

    /// <summary>Every 150 ms: counters, temperature alarms, the log record and, when on, the datamonitor frames.</summary>
    private void Tick()
    {
        lock (gate)
        {
            if (timer == null) { return; }
            double now = Now, dt = now - lastTick;
            lastTick = now;
            ticks++;
            var reading = Live();
            if (engineRunning)
            {
                runtimeSeconds += dt;
                maxRpm = Math.Max(maxRpm, reading.Rpm);
                if (reading.Knock) { knocks++; }
            }
            bool hot = tempEnabled && reading.Temperature >= tempWarn;
            if (hot && !overTemperature) { temperatureAlarms++; AddEvent("temperature alarm"); }
            overTemperature = hot;
            if (recording != null) { Record(now, reading); }
            if (!datamonitor) { return; }

            Send(1, 3, 4, reading.Rpm, reading.Timing, (uint)(now * 1000));
            if (reading.Limited != limiterActive || ticks % 10 == 0)
            {
                limiterActive = reading.Limited;
                Send(1, 3, 5, limiterActive);
            }
            if (ticks % 13 == 0) { Send(1, 3, 0, engineRunning); }
            if (ticks % 33 == 0) { Send(1, 3, 3, Battery(reading.Vin)); }
        }
    }

    /// <summary>J: {2;29;vin;tps;dc;thermocouple;knocks;airTemp;airPressure}.</summary>
    private void SendSensors()
    {
        var r = Live();
        Send(2, 29, r.Vin, r.Tps, r.Aperture, r.Thermocouple, knocks, r.AirTemperature, r.AirPressure);
    }

    private void SendCounters() => Send(1, 13, temperatureAlarms, outputTimeouts, startups, (long)runtimeSeconds, maxRpm);

    /// <summary>n clears the runtime too, b the other counters only.</summary>
    private void ResetCounters(bool andRuntime)
    {
        (temperatureAlarms, outputTimeouts, startups, maxRpm) = (0, 0, 0, 0);
        if (andRuntime) { runtimeSeconds = 0; }
        AddEvent(andRuntime ? "counters and runtime reset" : "counters reset");
        Send(1, 14, 1);
    }

    // ---- Data logger --------------------------------------------------------------------------

    /// <summary>{1;15;state;ms;count}: 1 and the running time while recording, else 0 and the last record's duration.</summary>
    private object[] LogState() => recording != null
        ? [1, 15, 1, (long)((Now - recordingStart) * 1000), sessions.Count]
        : [1, 15, 0, sessions.Count > 0 ? sessions[^1].DurationMs : 0u, sessions.Count];

    private void StartRecording()
    {
        if (recording == null)
        {
            recording = new LogSession { Name = nextLogName ?? "LOG" + (sessions.Count + 1) };
            nextLogName = null;
            (recordingStart, recordingMap) = (Now, activeTiming);
            recording.Lines.Add("2;" + activeTiming);
            AddEvent("log record started");
        }
        Send(LogState());
    }

    private void StopRecording()
    {
        if (recording != null) { StoreRecording(); }
        Send(LogState());
    }

    private void StoreRecording()
    {
        recording.DurationMs = (uint)((Now - recordingStart) * 1000);
        sessions.Add(recording);
        if (sessions.Count > MAX_SESSIONS) { sessions.RemoveAt(0); }
        recording = null;
        AddEvent("log record stored");
    }

    private void Record(double now, Reading reading)
    {
        if (recording.Lines.Count >= MAX_SESSION_LINES) { return; }
        if (recordingMap != activeTiming) { recordingMap = activeTiming; recording.Lines.Add("2;" + activeTiming); }
        recording.Lines.Add(LogLine((uint)((now - recordingStart) * 1000), reading));
    }

    /// <summary>1;ms;rpm;timing;vin;tps;dc;thermocouple;gear;temperature;airPressure;lambda;knocks</summary>
    private static string LogLine(uint ms, Reading r) => "1;" + Fields([ms, r.Rpm, r.Timing, r.Vin, r.Tps, r.Aperture,
        r.Thermocouple, r.Gear, r.Temperature, r.AirPressure, r.Lambda, r.Knock ? 1 : 0]);

    /// <summary>t: names the record running now, else the last stored one, else the next one.</summary>
    private void NameLastLog(string name)
    {
        name = name.Replace(';', '-').Replace('\n', '-').Replace('\r', '-');
        if (recording != null) { recording.Name = name; }
        else if (sessions.Count > 0) { sessions[^1].Name = name; }
        else { nextLogName = name; }
    }

    /// <summary>
    /// G: {1;16;1;n} alone (the program switches its terminator to "\n" on it), then per session
    /// "#2", "3;name" and its lines, and {1;16;2}; finally {1;16;0}. Every piece ends with "\n".
    /// </summary>
    private void DownloadLogs()
    {
        Send(1, 16, 1, sessions.Count);
        foreach (var session in sessions)
        {
            Emit("#2\n3;" + session.Name + "\n" + string.Join("\n", session.Lines) + "\n");
            Emit(Frame(1, 16, 2) + "\n");
        }
        Emit(Frame(1, 16, 0) + "\n");
    }

    // ---- Self-test and system log --------------------------------------------------------------

    /// <summary>7: {1;98;0}, one {1;98;id;1|0[;value]} per test, then {1;98;1;number of failed tests}.</summary>
    private void RunSelfTest()
    {
        var r = Live();
        bool valveOk = !(valveEnabled && valveType != 3 && Valve(activeValve) == null);
        var items = new List<(int Id, bool Pass, object Value)>
        {
            (7, true, null), (8, true, null), (9, true, null),
            (10, r.Vin >= 9 && r.Vin <= 16, r.Vin),
            (11, true, null), (12, true, null), (13, true, null), (14, true, null), (15, true, null),
            (16, true, null), (17, true, null), (18, true, null), (19, true, null), (20, true, null), (21, true, null),
            (22, r.Tps >= 0 && r.Tps <= 100, r.Tps),
            (23, !thermoEnabled || r.Thermocouple < 1200, r.Thermocouple),
            (24, !airEnabled || (r.AirPressure > 300 && r.AirPressure < 1200), r.AirPressure),
            (25, !tempEnabled || (r.Temperature >= tMin && r.Temperature <= tMax), r.Temperature),
            (33, true, knocks), (34, true, null),
            (35, valveOk, null), (36, valveOk, null), (37, true, null), (38, true, null), (39, true, null), (41, true, null),
        };
        Send(1, 98, 0);
        foreach (var (id, pass, value) in items)
        {
            if (value == null) { Send(1, 98, id, pass); } else { Send(1, 98, id, pass, value); }
        }
        int failed = items.Count(i => !i.Pass);
        AddEvent("self-test: " + failed + " failed");
        Send(1, 98, 1, failed);
    }

    /// <summary>0: {1;95;0}, the log text (lines ending with "\n", no braces), then {1;95;1} at the start of a line.</summary>
    private void SendSystemLog()
    {
        var lines = new List<string>
        {
            $"boot: model {model} fw {firmware} hw {hardware} sn {serial} licence {licence}",
            $"config: stator {stator} strokes {strokes} pulses {pulses} missing {missingPulses} static {Fields([staticTiming])}",
            $"maps: timing [{string.Join(",", Enumerable.Range(1, TIMING_MAPS).Where(i => timingMaps[i] != null))}] active {activeTiming}, " +
                $"power valve [{string.Join(",", Enumerable.Range(1, VALVE_MAPS).Where(i => valveMaps[i] != null))}] active {activeValve}",
            $"limiter: {(revLimiterOn ? (Timing(activeTiming)?.Limiter ?? 0) + " rpm" : "off")}",
            $"counters: startups {startups} runtime {(long)runtimeSeconds} s max {maxRpm} rpm temperature alarms {temperatureAlarms}",
            $"logger: {sessions.Count} sessions{(recording != null ? ", recording" : string.Empty)}",
            $"signal rpm test: {(signalTestOn ? signalTestRpm + " rpm" : "off")}",
            $"pin: {(pin == null ? "none" : "set")}",
        };
        lines.AddRange(events);
        Send(1, 95, 0);
        Emit(string.Join("\n", lines) + "\n");
        Send(1, 95, 1);
    }

    private void AddEvent(string text)
    {
        events.Enqueue(FormattableString.Invariant($"[{Now,9:F3}] {text}").Replace('{', '(').Replace('}', ')'));
        if (events.Count > MAX_EVENTS) { events.Dequeue(); }
    }
}
