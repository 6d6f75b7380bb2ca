/*
 * Builds an offline demonstration device with fixed identity and license values, an engine state
 * of OFF, a fresh elreTo configuration, a disabled map switch, one timing map and one power-valve
 * map. Each map is stored under id 1 in the state's map tables, and then the power valve is set up
 * as an enabled servo.
 */
using TalmeLia.Licensing;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;

namespace TalmeLia.Models;

public class ElreToDemoDevice : SparkDevice
{
    public ElreToDemoDevice() : base("/DEMO")
    {
        ModelType = SparkModelType.TALMELIA_ELRETO_B_ECU;
        DisplayName = "SparkDemo";
        FirmwareVersion = "3.2.14";
        HardwareRevision = "9";
        Serial = "0";
        License = SparkLicense.FromCode(2776u);

        State.CurrentEngineState = EngineState.OFF;
        // Must be set before map1 is built, since the timing map constructor receives this angle.
        State.StaticTimingAngle = 20;
        // A configuration of its own, so edits made through the demo leave
        // ElreToConfiguration.Default as it is.
        State.CurrentConfiguration = new ElreToConfiguration("elreTo");
        State.RevLimiterState = RevLimiterState.IDLE;
        // Names maps 1 and 2 for switching but leaves switching off; only timing map 1 is stored
        // below.
        State.MapSwitch = new()
        {
            FirstMapId = 1,
            SecondMapId = 2,
            Enabled = false
        };

        // The writes below fill indices 0 to 19 with rising RPM, so the timing point count must be
        // at least 20.
        DeviceTimingMap map1 = new(1, GetMapPointsCount(MapType.MAP_TIMING), State.StaticTimingAngle);
        map1.RPM[0] = 500;
        map1.TimingAngle[0] = 18;
        map1.RPM[1] = 1000;
        map1.TimingAngle[1] = 17;
        map1.RPM[2] = 1200;
        map1.TimingAngle[2] = 17.5m;
        map1.RPM[3] = 1800;
        map1.TimingAngle[3] = 17.7m;
        map1.RPM[4] = 2200;
        map1.TimingAngle[4] = 15;
        map1.RPM[5] = 2500;
        map1.TimingAngle[5] = 14;
        map1.RPM[6] = 3000;
        map1.TimingAngle[6] = 12.5m;
        map1.RPM[7] = 4000;
        map1.TimingAngle[7] = 12.5m;
        map1.RPM[8] = 5000;
        map1.TimingAngle[8] = 12;
        map1.RPM[9] = 6000;
        map1.TimingAngle[9] = 11;
        map1.RPM[10] = 7000;
        map1.TimingAngle[10] = 10;
        map1.RPM[11] = 8000;
        map1.TimingAngle[11] = 9.5m;
        map1.RPM[12] = 9000;
        map1.TimingAngle[12] = 9.2m;
        map1.RPM[13] = 10000;
        map1.TimingAngle[13] = 8.2m;
        map1.RPM[14] = 11000;
        map1.TimingAngle[14] = 8;
        map1.RPM[15] = 12000;
        map1.TimingAngle[15] = 7.6m;
        map1.RPM[16] = 13000;
        map1.TimingAngle[16] = 7.3m;
        map1.RPM[17] = 14000;
        map1.TimingAngle[17] = 7;
        map1.RPM[18] = 15000;
        map1.TimingAngle[18] = 6;
        map1.RPM[19] = 18000;
        map1.TimingAngle[19] = 5;
        // Lower than the 18000 RPM of the last point, so that point lies above the limit.
        map1.RpmLimit = 15000;
        State.StoredTimingMaps[1] = map1;
        // Selects stored map 1 as the active timing map; the key matches the id given to map1.
        State.CurrentMapIds[MapType.MAP_TIMING] = 1;

        // Five points with rising RPM; the aperture climbs to 50 percent at 7000 RPM and falls
        // back to 20 at 10000.
        DevicePowervalveMap pvMap1 = new(1, GetMapPointsCount(MapType.MAP_POWERVALVE));
        pvMap1.RPM[0] = 1000;
        pvMap1.AperturePercent[0] = 20;
        pvMap1.RPM[1] = 5000;
        pvMap1.AperturePercent[1] = 30;
        pvMap1.RPM[2] = 7000;
        pvMap1.AperturePercent[2] = 50;
        pvMap1.RPM[3] = 8000;
        pvMap1.AperturePercent[3] = 40;
        pvMap1.RPM[4] = 10000;
        pvMap1.AperturePercent[4] = 20;
        State.StoredPowervalveMaps[1] = pvMap1;

        State.PowerValve.Type = PowerValveType.POWERVALVE_TYPE_SERVO;
        State.PowerValve.ActivationThreshold = 10000;
        State.PowerValve.Enabled = true;
    }
}
