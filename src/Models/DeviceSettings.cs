/*
 * Holds the settings model for the elreTo controller and a fixed catalogue of ignition stators.
 * ElreToConfiguration carries pulse and timing counts plus the selected EngineIgnition and working
 * mode. EngineIgnition describes one stator by id, display name, rotor type, allowed stroke modes
 * and whether it emits multiple pulses. KNOWN_IGNITIONS gathers the 26 predefined stators in
 * ascending Id order, so the stator with Id n sits at index n - 1. The System.ComponentModel
 * import serves the Description attributes on the rotor types.
 */
using System.ComponentModel;

namespace TalmeLia.Models;

/// <summary>
/// Configuration for the elreTo controller; identity for hashing rests on Name alone, so two
/// instances with the same name hash alike whatever their pulse or timing values.
/// </summary>
public class ElreToConfiguration(string name) : BaseSparkConfiguration(name)
{
    /// <summary>
    /// One shared instance with settable properties, so a change made through Default is seen by
    /// every holder of it.
    /// </summary>
    public static readonly ElreToConfiguration Default = new("elreTo");

    /// <summary>
    /// Starts as the parameterless EngineIgnition: Id 0, empty name, no supported modes,
    /// INNER_ROTOR (the enum's zero value) and MultiPulses false. No entry of KNOWN_IGNITIONS has
    /// Id 0, so the default matches none of them.
    /// </summary>
    public EngineIgnition Ignition { get; set; } = new();

    /// <summary>
    /// Kept apart from Ignition; nothing here checks that the chosen mode appears in
    /// Ignition.SupportedModes.
    /// </summary>
    public EngineIgnition.WorkingMode WorkingMode { get; set; } = EngineIgnition.WorkingMode.TWO_STROKES;

    /// <summary>
    /// Defaults to a single pulse; among the predefined stators only STATOR_PICKUP_MULTIPULSE has
    /// MultiPulses set.
    /// </summary>
    public uint Pulses { get; set; } = 1;

    public uint MissingPulses { get; set; } = 0;

    public uint TdcPulses { get; set; } = 0;

    public uint SparkAdvancePulses { get; set; } = 0;

    public uint PickupThreshold { get; set; } = 0;

    public uint StartupRevolutions { get; set; } = 2;

    public uint IgnitionDelay { get; set; } = 0;

    public uint IgnitionCoildWd { get; set; } = 1500;

    public override int GetHashCode()
    {
        return HashCode.Combine(Name);
    }


    /// <summary>
    /// Returns only the name, so two configurations with one name print alike.
    /// </summary>
    public override string ToString() => Name;
}

public class EngineIgnition
{
    /// <summary>
    /// Each member carries a Description attribute, readable through System.ComponentModel, giving
    /// a text label in place of the upper-case identifier.
    /// </summary>
    public enum RotorType
    {
        [Description("InnerRotor")]
        INNER_ROTOR,
        [Description("OuterRotorWithPickup")]
        OUTER_ROTOR_WITH_PICKUP,
        [Description("OuterRotorWithoutPickup")]
        OUTER_ROTOR_WITHOUT_PICKUP
    }

    /// <summary>
    /// Member values equal the stroke count, so a cast gives the number: (int)FOUR_STROKES is 4.
    /// </summary>
    public enum WorkingMode
    {
        TWO_STROKES = 2,
        FOUR_STROKES = 4
    }

    /// <summary>
    /// Each predefined stator passes id, display name, rotor type, allowed stroke modes and the
    /// multi-pulse flag. The ids run 1 to 26 without repeats, though the declaration order differs
    /// from the id order.
    /// </summary>
    public static EngineIgnition STATOR_PVL_1007DIGITAL_CW = new(1, "PVL 1007 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1007DIGITAL_CCW = new(2, "PVL 1007 CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1443ANALOG_CW = new(3, "PVL 1443 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1443ANALOG_CCW = new(4, "PVL 1443 CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_KZ3200WANALOG_CW = new(5, "Selettra KZ3200W / SML CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_KZ3200WANALOG_CCW = new(6, "Selettra KZ3200W / SML CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_NO2019ANALOG_CW = new(7, "Selettra NO2019 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_NO2019ANALOG_CCW = new(8, "Selettra NO2019 CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1042DIGITAL_CW = new(9, "PVL 1042 / Stage6 RT MK2 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1042DIGITAL_CCW = new(10, "PVL 1042 / Stage6 RT MK2 CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1419_CW = new(11, "PVL 1419 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_MHR_TEAM2_CW = new(13, "MHR TEAM2 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_MHR_TEAM2_CCW = new(14, "MHR TEAM2 CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_NO2019ITALKIT_CW = new(15, "Selettra NO2019 Italkit CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_NO2019ITALKIT_CCW = new(16, "Selettra NO2019 Italkit CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_P3356E_CW = new(18, "Selettra P3356E CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_SELETTRA_P3356E_CCW = new(19, "Selettra P3356E CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1018VESPA_CW = new(20, "PVL 1018 Vespa CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1018VESPA_CCW = new(21, "PVL 1018 Vespa CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    /// <summary>
    /// One of two predefined stators allowing both two- and four-stroke modes, the other being
    /// STATOR_PICKUP_MULTIPULSE.
    /// </summary>
    public static EngineIgnition STATOR_SIPSPORT_VESPA = new(22, "SIP Sport Vespa", RotorType.OUTER_ROTOR_WITH_PICKUP, [WorkingMode.TWO_STROKES, WorkingMode.FOUR_STROKES], false);

    public static EngineIgnition STATOR_PVL_1442_CW = new(23, "PVL 1442 CW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PVL_1442_CCW = new(24, "PVL 1442 CCW", RotorType.INNER_ROTOR, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_PICKUP = new(12, "Generic pickup (2 stroke, Single pulse)", RotorType.OUTER_ROTOR_WITH_PICKUP, [WorkingMode.TWO_STROKES], false);

    public static EngineIgnition STATOR_4STROKE_1PULSE = new(25, "Generic pickup (4 stroke, Single pulse)", RotorType.OUTER_ROTOR_WITH_PICKUP, [WorkingMode.FOUR_STROKES], false);

    public static EngineIgnition STATOR_PICKUP_MULTIPULSE = new(17, "Generic pickup (2-4 stroke, Multi pulses)", RotorType.OUTER_ROTOR_WITH_PICKUP, [WorkingMode.TWO_STROKES, WorkingMode.FOUR_STROKES], true);

    /// <summary>
    /// The only predefined stator using OUTER_ROTOR_WITHOUT_PICKUP.
    /// </summary>
    public static EngineIgnition STATOR_IDM_VESPA = new(26, "IDM Vespa", RotorType.OUTER_ROTOR_WITHOUT_PICKUP, [WorkingMode.TWO_STROKES], false);

    public uint Id;
    public string Name = string.Empty;
    public RotorType Rotor;
    public WorkingMode[] SupportedModes = [];
    public bool MultiPulses;

    /// <summary>
    /// Stores the passed array itself rather than a copy, so later changes to that array show
    /// through SupportedModes.
    /// </summary>
    public EngineIgnition(uint id, string name, RotorType rotorType, WorkingMode[] workingModes, bool multiPulses)
    {
        Id = id;
        Name = name;
        Rotor = rotorType;
        SupportedModes = workingModes;
        MultiPulses = multiPulses;
    }

    /// <summary>
    /// Name stays empty and SupportedModes an empty array from the field initializers; Id 0 is used
    /// by no predefined stator.
    /// </summary>
    public EngineIgnition()
    {
        Id = 0;
    }

    /// <summary>
    /// Static initializers run in textual order, so this list must stay below the stator fields it
    /// names; placed above them it would be filled with nulls. Entries are in ascending Id, e.g.
    /// index 11 holds STATOR_PICKUP with Id 12.
    /// </summary>
    public static List<EngineIgnition> KNOWN_IGNITIONS = [
        STATOR_PVL_1007DIGITAL_CW,
        STATOR_PVL_1007DIGITAL_CCW,
        STATOR_PVL_1443ANALOG_CW,
        STATOR_PVL_1443ANALOG_CCW,
        STATOR_SELETTRA_KZ3200WANALOG_CW,
        STATOR_SELETTRA_KZ3200WANALOG_CCW,
        STATOR_SELETTRA_NO2019ANALOG_CW,
        STATOR_SELETTRA_NO2019ANALOG_CCW,
        STATOR_PVL_1042DIGITAL_CW,
        STATOR_PVL_1042DIGITAL_CCW,
        STATOR_PVL_1419_CW,
            STATOR_PICKUP,
            STATOR_MHR_TEAM2_CW,
            STATOR_MHR_TEAM2_CCW,
            STATOR_SELETTRA_NO2019ITALKIT_CW,
            STATOR_SELETTRA_NO2019ITALKIT_CCW,
            STATOR_PICKUP_MULTIPULSE,
            STATOR_SELETTRA_P3356E_CW,
            STATOR_SELETTRA_P3356E_CCW,
            STATOR_PVL_1018VESPA_CW,
            STATOR_PVL_1018VESPA_CCW,
            STATOR_SIPSPORT_VESPA,
            STATOR_PVL_1442_CW,
            STATOR_PVL_1442_CCW,
            STATOR_4STROKE_1PULSE,
            STATOR_IDM_VESPA
    ];
}
