// Stand-in for the engine control unit (a device these machines lack): one unit (model 12,
// firmware 3.2.14, hardware revision 9 unless told otherwise, API 2) that keeps its state in
// memory and answers the program's text protocol from that state, so what the program writes it
// reads back later. This file: the public API, the command table, the settings commands, the PIN
// lock and the startup stream.
using System.Globalization;

namespace ControlUnit;

/// <summary>
/// One control unit. <see cref="Receive"/> takes one client message's text; everything the unit
/// sends comes out of <see cref="Output"/>: one framed message "{...}" per call, or, during a log
/// download, lines that each end with "\n". Every entry point runs under one lock, so an answer of
/// several frames is never interleaved with the datamonitor stream.
/// </summary>
public partial class ControlUnitStandIn : IDisposable
{
    /// <summary>Raised with each piece of text the unit sends.</summary>
    public event Action<string> Output;

    // Every lockable function (bit values 2 to 8192) is locked while a PIN is set.
    private const uint LOCKED_FUNCTIONS_MASK = 16382;

    private readonly object gate = new();
    private readonly Dictionary<string, Action<string[]>> commands;
    // The value a multi-step exchange waits for. It returns false when the text is not such a
    // value, and the text is then read as a command.
    private Func<string, bool> step;

    // Identity (MainMenu)
    private readonly string firmware, hardware, serial = "0";
    private readonly int model = 12;
    private readonly uint licence = 2776;
    private int multiPurposePin; // 0 quick shift digital, 1 analog, 2 switch-off, 3 launch control

    // Engine configuration (the fields of the BaseInfo frame)
    private decimal staticTiming = 20;
    private int stator = 1, strokes = 2, pulses = 1, missingPulses, tdcPulses, sparkAdvancePulses, pickupThreshold;
    private int startupRevolutions = 2, ignitionDelay, coilDwell = 1500;
    private readonly bool mapJump = false; private readonly int mapJumpStep = 0; // no command sets the map jump

    // Functions
    private bool revLimiterOn = true;
    private bool switchEnabled; private uint switchMap1 = 1, switchMap2 = 2; private int switchType = 2;
    private bool launchEnabled; private int launchRpm = 8000, launchRestore = 500, launchPercent = 50; private decimal launchTiming = 1.5m;
    private bool quickShiftOn; private int qsDelay = 70, qsRestore = 20, qsSensor, qsPiezo = 100; private decimal qsTimingDelay;
    private bool signalTestOn; private int signalTestRpm;
    private bool valveEnabled = true, valveInverted; private int valveType = 1, valveThreshold = 10000;
    private bool jetEnabled; private int jetMode, jetStart = 8000, jetStop = 12000, jetTpsMin, jetTpsMax = 5, jetFrequency = 10;
    private bool shiftLight, knockOutput, tachOutput; private int shiftLightRpm = 11000;
    private bool fuelPump, waterPump; private int waterMode, waterTMin = 30, waterTMax = 70, waterDutyMin = 50, waterDutyMax = 100;

    // Sensors configuration (the fields of {1;43;...}, in the order of the K command)
    private bool airEnabled = true, knockEnabled = true, tempEnabled = true, thermoEnabled = true, lambdaEnabled;
    private decimal airConv = 1, airMin = 0.4m, airMax = 4.65m, airOffset, beta = 3950;
    private int knockSensitivity = 50, tMin = -20, tMax = 120, rMin = 383, rMax = 87428, t0 = 25, r0 = 10000;
    private int tempWarn = 100, thermoWarn = 800, knockWindow = 10;

    // PIN lock: none at first. A set PIN locks the unit again at each link opening.
    private string pin;
    private bool unlocked = true;

    /// <summary>A unit of the given firmware version and hardware revision (the demo unit's by default).</summary>
    public ControlUnitStandIn(string firmware = "3.2.14", string hardware = "9")
    {
        (this.firmware, this.hardware) = (firmware, hardware);
        InitMaps();
        InitLogs();
        commands = new()
        {
            ["z"] = _ => RequireUnlock(SendStartup),
            ["d"] = _ => SetDatamonitor(true),
            ["g"] = _ => SetDatamonitor(false),
            ["o"] = _ => TurnOffEngine(),
            ["J"] = _ => SendSensors(),
            ["f"] = _ => SendCounters(),
            ["n"] = _ => ResetCounters(true),
            ["b"] = _ => ResetCounters(false),
            ["H"] = _ => Send(LogState()),
            ["I"] = _ => StartRecording(),
            ["i"] = _ => StopRecording(),
            ["E"] = _ => StopRecording(),
            ["G"] = _ => DownloadLogs(),
            ["t"] = a => WithValue(a, Frame(1, 17, 1), TakeText(name => { NameLastLog(name); Send(1, 17, 0); })),
            ["5"] = _ => Send(1, 99, flashRestores, flashFails, lastSwitchOffRpm),
            ["7"] = _ => RunSelfTest(),
            ["0"] = _ => SendSystemLog(),
            ["s"] = a => WithValue(a, Frame(1, 8, 0), TakeMapId(ShowMap)),
            ["m"] = a => WithValue(a, Frame(2, 4, 0), TakeMapId(CreateMap)),
            ["l"] = a => WithValue(a, Frame(1, 9, 0), TakeMapId(LoadMap)),
            ["F"] = a => WithValue(a, Frame(1, 6, 0), TakeMapId(DeleteMap)),
            ["e"] = a => WithValue(a, Frame(1, 5, 0), TakeText(DeleteAllMaps)),
            ["h"] = a => WithValue(a, Frame(1, 7, 0, 0, 50), TakeDec(adv => { staticTiming = adv; Send(1, 7, 1); })),
            ["c"] = a => WithValue(a, Frame(1, 12, 0, 18000), TakeUInt(SetLimiter)),
            ["r"] = _ => { revLimiterOn = true; Send(1, 11, 1, Timing(activeTiming)?.Limiter ?? 0); },
            ["v"] = _ => { revLimiterOn = false; Send(1, 11, 0); },
            ["B"] = SetEngineConfiguration,
            ["S"] = a =>
            {
                if (a.Length >= 3) { EnableMapSwitch(ToUInt(a[0]), ToUInt(a[1]), ToInt(a[2])); return; }
                uint m1 = 0, m2 = 0;
                Ask(() => EnableMapSwitch(m1, m2, switchType),
                    (Frame(1, 21, 1, 1), TakeUInt(v => m1 = v)), (Frame(1, 21, 1, 2), TakeUInt(v => m2 = v)));
            },
            ["T"] = _ => { switchEnabled = false; Send(MapSwitchState()); },
            ["U"] = _ => Send(MapSwitchState()),
            ["42"] = _ => Send(1, 94, 0), // OTA reboot: unsupported by this unit
            ["C"] = a =>
            {
                (launchEnabled, launchRpm, launchTiming) = (ToFlag(a[0]), ToInt(a[1]), ToDec(a[2]));
                (launchRestore, launchPercent) = (ToInt(a[3]), ToInt(a[4]));
                Send(1, 51, 1);
            },
            ["p"] = a =>
            {
                if (a.Length >= 4) { SetPowerValve(ToInt(a[0]), ToInt(a[1]), ToFlag(a[2]), ToFlag(a[3])); return; }
                int type = 0, threshold = 0; bool enabled = false;
                Ask(() => SetPowerValve(type, threshold, enabled, valveInverted),
                    (Frame(1, 31, 0), TakeInt(v => type = v)),
                    (Frame(1, 31, 1, 0, 18000), TakeInt(v => threshold = v)),
                    (Frame(1, 31, 2), TakeInt(v => enabled = v != 0)));
            },
            // "j;<rpm>" is the signal RPM test, "j;<7 fields>" and the bare step form the power jet.
            ["j"] = a =>
            {
                if (a.Length == 1) { (signalTestOn, signalTestRpm) = (true, ToInt(a[0])); Send(1, 23, 2, signalTestRpm); return; }
                if (a.Length >= 7) { SetPowerJet(a.Select(ToInt).ToArray()); return; }
                var f = new int[7];
                Ask(() => SetPowerJet(f),
                    (Frame(1, 36, 0), TakeInt(v => f[0] = v)),
                    (Frame(1, 36, 1, 0, 18000), TakeInt(v => f[1] = v)),
                    (Frame(1, 36, 2, 0, 18000), TakeInt(v => f[2] = v)),
                    (Frame(1, 36, 11, 0, 100), TakeInt(v => f[3] = v)),
                    (Frame(1, 36, 12, 0, 100), TakeInt(v => f[4] = v)),
                    (Frame(1, 36, 13), TakeInt(v => f[5] = v)),
                    (Frame(1, 36, 3), TakeInt(v => f[6] = v)));
            },
            ["X"] = _ => { signalTestOn = false; Send(1, 23, 0); },
            ["k"] = a =>
            {
                if (a.Length >= 5)
                {
                    (qsDelay, qsTimingDelay, qsRestore) = (ToInt(a[0]), ToDec(a[1]), ToInt(a[2]));
                    (qsSensor, qsPiezo, quickShiftOn) = (ToInt(a[3]), ToInt(a[4]), true);
                    Send(QuickShiftState());
                    return;
                }
                Ask(() => { quickShiftOn = true; Send(QuickShiftState()); }, (Frame(1, 25, 1, 500), TakeInt(v => qsDelay = v)));
            },
            ["Q"] = _ => { quickShiftOn = false; Send(QuickShiftState()); },
            ["W"] = SetPump,
            ["K"] = a =>
            {
                (airEnabled, airConv, airMin, airMax, airOffset) = (ToFlag(a[0]), ToDec(a[1]), ToDec(a[2]), ToDec(a[3]), ToDec(a[4]));
                (knockEnabled, knockSensitivity, tempEnabled) = (ToFlag(a[5]), ToInt(a[6]), ToFlag(a[7]));
                (tMin, tMax, rMin, rMax, t0, r0, tempWarn) = (ToInt(a[8]), ToInt(a[9]), ToInt(a[10]), ToInt(a[11]), ToInt(a[12]), ToInt(a[13]), ToInt(a[14]));
                (thermoEnabled, thermoWarn, lambdaEnabled, beta, knockWindow) = (ToFlag(a[15]), ToInt(a[16]), ToFlag(a[17]), ToDec(a[18]), ToInt(a[19]));
                Send(1, 39, 99);
            },
            ["y"] = a => WithValue(a, Frame(1, 42, 0), TakeInt(t => { multiPurposePin = t; Send(1, 42, 1); })),
            ["O"] = a =>
            {
                (shiftLight, shiftLightRpm, knockOutput, tachOutput) = (ToFlag(a[0]), ToInt(a[1]), ToFlag(a[2]), ToFlag(a[3]));
                Send(1, 45, 1);
            },
            // Removing a set PIN ("P;_") asks for it even on an unlocked link, as a unit guarding its PIN does.
            ["P"] = a => RequireUnlock(() => WithValue(a, Frame(1, 28, 3), TakeText(ChangePin)), a is ["_"] && pin != null),
        };
    }

    /// <summary>Opens the link: the engine starts, the datamonitor is off and a set PIN locks the unit.</summary>
    public void Start()
    {
        lock (gate)
        {
            step = null;
            unlocked = pin == null;
            datamonitor = false;
            if (!engineRunning) { StartEngine(); }
            lastTick = Now;
            timer ??= new Timer(_ => Tick(), null, TICK_MS, TICK_MS);
        }
    }

    /// <summary>Closes the link: streaming stops, a running log record is stored and the engine stops.</summary>
    public void Stop()
    {
        lock (gate)
        {
            timer?.Dispose();
            timer = null;
            step = null;
            datamonitor = false;
            if (recording != null) { StoreRecording(); }
            if (engineRunning) { StopEngine(); }
        }
    }

    public void Dispose() => Stop();

    /// <summary>Handles one client message's text (no terminator). Unknown or malformed commands get no answer.</summary>
    public void Receive(string command)
    {
        string text = (command ?? string.Empty).Trim();
        if (text.Length == 0) { return; }
        lock (gate)
        {
            if (text == "q") { step = null; return; } // cancel: drop any multi-step exchange
            string[] parts = text.Split(';');
            try
            {
                if (step != null && step(text)) { return; }
                if (commands.TryGetValue(parts[0], out var handler)) { handler(parts[1..]); }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                // A malformed command is ignored, like an unknown one.
            }
        }
    }

    // ---- Startup ----------------------------------------------------------------------------

    /// <summary>The state frames in the order the unit's firmware sends them; on 3.2.14 {1;43;...} ends the stream.</summary>
    private void SendStartup()
    {
        Send(1, 1, firmware, hardware, serial, model, licence, 0, multiPurposePin);
        Send(1, 96, 0); // no partner features: the program uses the firmware defaults (4 timing, 2 power-valve maps)
        Send(1, 8, 3, activeTiming, staticTiming, stator, mapJump, mapJumpStep, strokes, pulses, missingPulses,
            tdcPulses, sparkAdvancePulses, pickupThreshold, startupRevolutions, ignitionDelay, coilDwell);
        if (revLimiterOn && Timing(activeTiming) is { Limiter: > 0 } map) { Send(1, 11, 1, map.Limiter); } else { Send(1, 11, 0); }
        Send(1, 3, 0, engineRunning);
        Send(LogState());
        Send(MapSwitchState());
        Send(1, 50, launchEnabled, launchRpm, launchTiming, launchRestore, launchPercent);
        Send(QuickShiftState());
        Send(1, 32, valveType, activeValve, valveThreshold, valveEnabled, valveInverted);
        Send(2, 37, jetEnabled, jetMode, 0, jetStart, jetStop, jetTpsMin, jetTpsMax, jetFrequency);
        // Firmware after 3.2.14 sends the sensors frame before the outputs and pumps frames.
        bool sensorsLast = firmware.Split('.').Select(int.Parse).Aggregate((a, b) => a * 1000 + b) <= 3002014;
        if (!sensorsLast) { SendSensorsConfiguration(); }
        Send(1, 44, shiftLight, shiftLightRpm, knockOutput, tachOutput);
        Send(1, 46, fuelPump, waterPump, waterMode, waterTMin, waterTMax, waterDutyMin, waterDutyMax);
        if (sensorsLast) { SendSensorsConfiguration(); }
    }

    private void SendSensorsConfiguration() =>
        Send(1, 43, airEnabled, airConv, airMin, airMax, airOffset, knockEnabled, knockSensitivity, tempEnabled,
            tMin, tMax, rMin, rMax, t0, r0, tempWarn, thermoEnabled, thermoWarn, lambdaEnabled, beta, knockWindow);

    // ---- PIN --------------------------------------------------------------------------------

    /// <summary>Runs action at once when no PIN locks the unit and ask is false; otherwise asks {1;28;0} and runs it after the right PIN.</summary>
    private void RequireUnlock(Action action, bool ask = false)
    {
        if (unlocked && !ask) { action(); return; }
        Send(1, 28, 0);
        step = text =>
        {
            if (text.Contains(';') || commands.ContainsKey(text)) { return false; } // a command, not a PIN
            CheckPin(text, action);
            return true;
        };
    }

    /// <summary>{1;28;1}, unlock and run then for the right PIN; {1;28;2} otherwise (the unit keeps waiting).</summary>
    private void CheckPin(string text, Action then)
    {
        if (text != pin) { Send(1, 28, 2); return; }
        unlocked = true;
        step = null;
        Send(1, 28, 1);
        then();
    }

    /// <summary>"_" removes the PIN ({1;28;5}); anything else becomes the new PIN ({1;28;4;mask}).</summary>
    private void ChangePin(string newPin)
    {
        if (newPin.Length == 0) { throw new FormatException(); }
        if (newPin == "_")
        {
            pin = null;
            AddEvent("pin removed");
            Send(1, 28, 5);
            return;
        }
        pin = newPin;
        AddEvent("pin set");
        Send(1, 28, 4, LOCKED_FUNCTIONS_MASK);
    }

    // ---- Settings ---------------------------------------------------------------------------

    private object[] MapSwitchState() => [1, 22, switchEnabled, switchMap1, switchMap2, switchType];

    private object[] QuickShiftState() => quickShiftOn
        ? [1, 25, 2, qsDelay, qsTimingDelay, qsRestore, qsSensor, qsPiezo]
        : [1, 25, 0];

    /// <summary>Enables the map switch and loads its first map ({1;9;1;id}, or {1;9;2;id} if that map is empty).</summary>
    private void EnableMapSwitch(uint map1, uint map2, int type)
    {
        (switchEnabled, switchMap1, switchMap2, switchType) = (true, map1, map2, type);
        Send(MapSwitchState());
        LoadMap(map1.ToString(CultureInfo.InvariantCulture));
    }

    private void SetLimiter(uint rpm)
    {
        if (Timing(activeTiming) is { } map) { map.Limiter = rpm; }
        Send(1, 12, 1);
    }

    /// <summary>B;ign;strokes;pulses;missing;tdc;adv;pickup;startupRev;delay;coil, or the B step flow.</summary>
    private void SetEngineConfiguration(string[] a)
    {
        if (a.Length >= 10)
        {
            int[] f = a.Select(ToInt).ToArray();
            (stator, strokes, pulses, missingPulses, tdcPulses) = (f[0], f[1], f[2], f[3], f[4]);
            (sparkAdvancePulses, pickupThreshold, startupRevolutions, ignitionDelay, coilDwell) = (f[5], f[6], f[7], f[8], f[9]);
            AddEvent("engine configuration changed");
            Send(1, 35, 1);
            return;
        }
        Ask(() => { AddEvent("engine configuration changed"); Send(1, 35, 1); },
            (Frame(1, 35, 0), TakeInt(v => stator = v)),
            (Frame(1, 35, 2), TakeInt(v => strokes = v)),
            (Frame(1, 35, 3), TakeInt(v => pulses = v)),
            (Frame(1, 35, 4), TakeInt(v => missingPulses = v)),
            (Frame(1, 35, 5), TakeInt(v => tdcPulses = v)),
            (Frame(1, 35, 6), TakeInt(v => sparkAdvancePulses = v)));
    }

    /// <summary>Servo (1) and DC (2) valves follow the active power-valve map: enabling them without one answers {1;31;4}.</summary>
    private void SetPowerValve(int type, int threshold, bool enabled, bool inverted)
    {
        if (enabled && type != 3 && Valve(activeValve) == null) { Send(1, 31, 4); return; }
        (valveType, valveThreshold, valveEnabled, valveInverted) = (type, threshold, enabled, inverted);
        Send(1, 31, 3);
    }

    /// <summary>Fields: mode, rpm start, rpm stop, TPS min, TPS max, frequency, enabled.</summary>
    private void SetPowerJet(int[] f)
    {
        (jetMode, jetStart, jetStop, jetTpsMin, jetTpsMax, jetFrequency, jetEnabled) = (f[0], f[1], f[2], f[3], f[4], f[5], f[6] != 0);
        Send(1, 36, 4);
    }

    /// <summary>W;1;en (fuel) or W;2;en;mode;tMin;tMax;dutyMin;dutyMax (water); the two pumps exclude each other.</summary>
    private void SetPump(string[] a)
    {
        if (a[0] == "1")
        {
            fuelPump = ToFlag(a[1]);
            waterPump &= !fuelPump;
        }
        else if (a[0] == "2")
        {
            (waterPump, waterMode, waterTMin, waterTMax) = (ToFlag(a[1]), ToInt(a[2]), ToInt(a[3]), ToInt(a[4]));
            (waterDutyMin, waterDutyMax) = (ToInt(a[5]), ToInt(a[6]));
            fuelPump &= !waterPump;
        }
        else { return; }
        Send(1, 47, 1);
    }

    // ---- Multi-step exchanges and text helpers ------------------------------------------------

    /// <summary>
    /// The one-shot form carries its value after ';' (all of it, ';' included); the bare form sends
    /// request and waits for the value. Either way take gets the value.
    /// </summary>
    private void WithValue(string[] args, string request, Func<string, bool> take)
    {
        if (args.Length == 0) { Ask(() => { }, (request, take)); }
        else if (!take(string.Join(";", args))) { throw new FormatException(); }
    }

    /// <summary>Sends each request in turn and waits for the value that answers it, then runs done.</summary>
    private void Ask(Action done, params (string Request, Func<string, bool> Take)[] questions)
    {
        int i = 0;
        void Next()
        {
            if (i == questions.Length) { step = null; done(); return; }
            var (request, take) = questions[i];
            step = text =>
            {
                if (!take(text)) { return false; }
                i++;
                Next();
                return true;
            };
            Emit(request);
        }
        Next();
    }

    private static Func<string, bool> TakeInt(Action<int> use) =>
        t => { bool ok = int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v); if (ok) { use(v); } return ok; };

    private static Func<string, bool> TakeUInt(Action<uint> use) =>
        t => { bool ok = uint.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out uint v); if (ok) { use(v); } return ok; };

    private static Func<string, bool> TakeDec(Action<decimal> use) =>
        t => { bool ok = decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v); if (ok) { use(v); } return ok; };

    private static Func<string, bool> TakeText(Action<string> use) => t => { use(t); return true; };

    private static int ToInt(string s) => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);

    private static uint ToUInt(string s) => uint.Parse(s, NumberStyles.None, CultureInfo.InvariantCulture);

    private static decimal ToDec(string s) => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

    private static bool ToFlag(string s) => ToInt(s) != 0;

    /// <summary>{v;id;p...}: bools as 1/0, numbers in the invariant culture (decimal point '.', no group separators).</summary>
    private static string Frame(params object[] fields) => "{" + Fields(fields) + "}";

    private static string Fields(object[] fields) => string.Join(";", fields.Select(f => f switch
    {
        bool b => b ? "1" : "0",
        double d => ((decimal)Math.Round(d, 2)).ToString(CultureInfo.InvariantCulture),
        IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
        _ => f.ToString(),
    }));

    private void Send(params object[] fields) => Emit(Frame(fields));

    private void Emit(string text) => Output?.Invoke(text);
}
