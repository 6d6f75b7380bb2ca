/*
 * Feeds ASCII frames through TalmeLiaMessageParser for a demo device and checks which message type
 * comes back and what its fields hold. A frame is a pair of braces around semicolon-separated
 * fields: the first field is the version and the second the message id, as FramingRules shows. Log
 * download lines are different: they are bare newline-ended text, read only while the device state
 * marks a download as running, and the test reads the result back from the state's download items.
 */
using System.Text;
using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Exceptions;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;
using TalmeLia.Communication.Protocol.Messages.Server.V2;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Tests;

/// <summary>
/// Device frames through the program's parser, one frame per message family.
/// </summary>
public class ParserTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test starts with a fresh demo device
    /// and the log download state set in one test cannot leak into another.
    /// </summary>
    private readonly SparkDevice device = new ElreToDemoDevice();

    /// <summary>
    /// Each call gets a new parser, so only the device state carries anything from one Parse call
    /// to the next.
    /// </summary>
    private ServerMessage Parse(string frame) => new TalmeLiaMessageParser().Parse(device, Encoding.ASCII.GetBytes(frame));

    [Fact]
    public void DeviceInfoFrameGivesModelFirmwareAndLicence()
    {
        // The fields after the id map in order to firmware, hardware revision and serial; the
        // positions after those give the model type and the licence code.
        var m = Assert.IsType<MainMenuMessage>(Parse("{1;1;3.2.14;9;123;12;2776;0;0}"));
        Assert.Equal("3.2.14", m.FirmwareVersion);
        Assert.Equal("9", m.HardwareRevision);
        Assert.Equal("123", m.Serial);
        Assert.Equal(SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU, m.ModelType);
        Assert.Equal(2776u, m.LicenseCode);
    }

    [Fact]
    public void DatamonitorFramesGiveEngineRpmAndTiming()
    {
        // Id 3 is the datamonitor family, and the next field picks the message: 4 gives rpm 5230
        // with timing 12.5, and 0 gives an engine state in which 1 reads as ON.
        var rpm = Assert.IsType<DatamonitorInfoRpmTimingMessage>(Parse("{1;3;4;5230;12.5;100}"));
        Assert.Equal(5230, rpm.Rpm);
        Assert.Equal(12.5m, rpm.TimingAngle);
        Assert.Equal(EngineState.ON, Assert.IsType<DatamonitorInfoEngineStateMessage>(Parse("{1;3;0;1}")).State);
    }

    [Fact]
    public void MapFramesGivePointsAndActivation()
    {
        // After id 8 and sub-field 1, the fields give map 2, point 3, rpm 1200 and timing 17.5;
        // the 20 between the map and the point is not checked.
        var point = Assert.IsType<ShowMapMessage_TimingPoint>(Parse("{1;8;1;2;20;3;1200;17.5}"));
        Assert.Equal((2u, 3u, 1200u, 17.5m), (point.MapId, point.PointId, point.RPM, point.Timing));
        // With id 9, sub-field 1 reports a finished map load for map 4. With id 8, sub-field 2
        // yields the map error instead of a point.
        Assert.Equal(4u, Assert.IsType<LoadMapMessage_Done>(Parse("{1;9;1;4}")).MapId);
        Assert.IsType<ShowMapMessage_Error>(Parse("{1;8;2;3}"));
    }

    [Fact]
    public void CountersFrameGivesCounters()
    {
        var m = Assert.IsType<CountersMessage>(Parse("{1;13;1;2;37;5400;12800}"));
        // After sub-field 1 the fields land in order in output timeout, startup times, run time
        // (read as a float) and max rpm.
        Assert.Equal((2, 37, 5400f, 12800), (m.OutputTimeout, m.StartupTimes, m.RunTime, m.MaxRpm));
    }

    [Fact]
    public void ConfigurationFrameMatchingAPresetKeepsThePresetAsItIs()
    {
        // {2;20;threshold;pulse;signals;polarity;ignition;battery}: the CDI 1 cycle-0 setup.
        var m = Assert.IsType<Communication.Protocol.Messages.Server.TalmeLiaOne.V2.CurrentConfiguration>(Parse("{2;20;12;20;1;0;0;0}"));
        // The parsed config carries the preset's name together with the reported threshold 12,
        // while the static preset still holds 0, so matching the frame must not change the shared
        // preset object.
        Assert.Equal(("CDI 1 cycle-0", 12), (m.Config.Name, m.Config.PickupSensorThreshold));
        Assert.Equal(0, TalmeLiaOneConfiguration.CDI1Cycle0.PickupSensorThreshold);
    }

    [Fact]
    public void LogDownloadLinesReadTheirDecimalsWhateverTheCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so a log line such as 12.6 or 1013.5 that parses
        // correctly here shows the parser does not follow the current culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            device.State.CurrentLogDownloadState = LogDownloadState.RUNNING;
            device.State.TempLogDownloadFormat = 2;
            Parse("1;1200;5230;12.5;12.6;35;20;480;3;85;1013.5;0.98;0\n");
            // TryPop takes the item that was pushed last. Its result is not checked, so a missing
            // item shows up as the IsType failure below.
            device.State.TempLogDownloadItems.TryPop(out var item);
            var line = Assert.IsType<LogDownloadMessage_EngineInfo>(item);
            Assert.Equal((12.6f, 1013.5f, 0.98f), (line.BoardVin, line.SensorAirPressure, line.SensorLambda));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void SensorFramesGiveReadingsInTheirFields()
    {
        // Id 29 parses by version. Version 2 gives SensorsMessage with a knock count. Version 1
        // gives SensorBoxStatusMessage, which puts a connected flag first and has no knock count.
        var v2 = Assert.IsType<SensorsMessage>(Parse("{2;29;12.6;35.5;1.2;480;3;25;1013}"));
        Assert.Equal((12.6f, 35.5f, 480f, 3u, 1013f), (v2.BoardVin, v2.Tps, v2.Thermocouple, v2.Knocks, v2.AirPressure));
        var v1 = Assert.IsType<SensorBoxStatusMessage>(Parse("{1;29;1;12.6;35.5;1.2;480;25;1013}"));
        Assert.True(v1.Connected);
        Assert.Equal((12.6f, 35.5f, 480f, 1013f), (v1.BoardVin, v1.Tps, v1.Thermocouple, v1.AirPressure));
    }

    [Fact]
    public void PinFramesGiveRequestAndChange()
    {
        Assert.IsType<PinLockMessage_PinRequest>(Parse("{1;28;0}"));
        Assert.Equal(8u, Assert.IsType<PinLockMessage_PinChanged>(Parse("{1;28;4;8}")).LockedFunctionsMask);
    }

    [Fact]
    public void SelfTestFramesGiveItemsWithStatus()
    {
        // Id 98 is the self-test: the next field picks the item (10 is the VIN read, 8 the red
        // LED) and the field after it is the status, where 1 means no error and 0 means an error.
        var vin = Assert.IsType<SelfTestMessage_VinRead>(Parse("{1;98;10;1;12.5}"));
        Assert.False(vin.Error);
        Assert.True(Assert.IsType<SelfTestMessage_LedRed>(Parse("{1;98;8;0}")).Error);
    }

    [Fact]
    public void EngineOffFrameGivesDone()
    {
        Assert.IsType<TurnOffEngineMessage_Done>(Parse("{1;10;1}"));
    }

    [Fact]
    public void FramingRules()
    {
        // Only the first frame of a chunk counts, text before it is skipped, even the '}' that
        // ends an earlier frame.
        Assert.IsType<LoadMapMessage_Done>(Parse("logo {1;9;1;4}{1;28;0}"));
        Assert.IsType<LoadMapMessage_Done>(Parse("} {1;9;1;4}"));
        // An empty field and an unknown version are errors; an unknown id gives nothing.
        Assert.Throws<ProtocolException>(() => Parse("{1;;2}"));
        Assert.Throws<ProtocolException>(() => Parse("{7;1;2}"));
        Assert.Null(Parse("{1;77;1}"));
    }
}
