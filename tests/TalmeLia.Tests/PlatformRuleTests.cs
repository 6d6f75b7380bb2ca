/*
 * Covers three platform rules: serial-port access decided from /proc status text and group-file
 * lines, a shell command whose output is larger than the pipe buffer still finishing, and the
 * local database remembering only the last connected unit.
 */
using Avalonia.Headless.XUnit;
using TalmeLia.Models;

namespace TalmeLia.Tests;

public class PlatformRuleTests
{
    private static readonly string[] Groups = ["root:x:0:", "dialout:x:20:", "users:x:100:"];

    /// <summary>
    /// Uid 0 passes even with no groups. Uid 1000 passes when group 20, dialout in Groups, is in
    /// its supplementary list, and fails with only 100.
    /// </summary>
    [Theory]
    [InlineData("Uid:\t0\t0\t0\t0\nGid:\t0\t0\t0\t0\nGroups:\t\n", true)]
    [InlineData("Uid:\t1000\t1000\t1000\t1000\nGid:\t100\t100\t100\t100\nGroups:\t20 100\n", true)]
    [InlineData("Uid:\t1000\t1000\t1000\t1000\nGid:\t100\t100\t100\t100\nGroups:\t100\n", false)]
    public void SerialPortsNeedRootOrTheDialoutGroup(string procStatus, bool allowed)
    {
        Assert.Equal(allowed, DesktopPlatformSpecifics.CanOpenSerialPorts(procStatus, Groups));
    }

    [Fact]
    public async Task ShellCommandPrintingMoreThanThePipeHoldsIsWaitedFor()
    {
        // The 30-second WaitAsync turns a hang, such as output filling the pipe before it is read,
        // into a test failure.
        await Task.Run(() => Utils.ShellExec("seq 100000")).WaitAsync(TimeSpan.FromSeconds(30));
    }

    [AvaloniaFact]
    public void OnlyTheLastConnectedUnitIsRememberedAndInvalidationForgetsIt()
    {
        var first = new SparkDevice("/dev/ttyACM0") { Serial = "1001" };
        var second = new SparkDevice("/dev/ttyACM1") { Serial = "1002" };
        App.LOCAL_DB.SetLastKnownDevice(first, Defines.InterfaceType.USB);
        App.LOCAL_DB.SetLastKnownDevice(second, Defines.InterfaceType.USB);

        Assert.False(App.LOCAL_DB.GetKnownDevice("1001").IsValid);
        Assert.Equal("/dev/ttyACM1", App.LOCAL_DB.GetLastKnownDevice().Address);

        App.LOCAL_DB.InvalidateLastKnownDevice();
        Assert.Null(App.LOCAL_DB.GetLastKnownDevice());
    }
}
