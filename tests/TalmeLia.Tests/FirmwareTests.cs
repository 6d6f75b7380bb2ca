/*
 * Drives firmware upgrade and restore end to end. A unit process listens on a file named ttyACM0
 * in a temporary folder, and a web server process serves a manifest and firmware files from
 * another temporary folder. The dialogs are clicked through page by page until their closing
 * MessageDialog appears, and the flashed result is checked by comparing the image the unit process
 * reports having saved with what was sent. Each test instance gets its own folders and processes;
 * Dispose kills the processes and puts the device folder and the version check URL back.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlUnit.Usb;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Models;
using TalmeLia.Views;
using TalmeLia.Views.Dialogs;

namespace TalmeLia.Tests;

/// <summary>
/// Firmware over USB: the program's own updater, driven by the upgrade and restore dialogs, against
/// the USB unit stand-in and its bootloader (stubs/ControlUnit.Usb) on a pseudo-terminal, and the
/// update server stand-in (stubs/WebServer), reached through TALMELIA_VERSION_CHECK_URL.
/// </summary>
public class FirmwareTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("talmelia-tty").FullName;
    private readonly string port;
    private readonly string firmware = Directory.CreateTempSubdirectory("talmelia-firmware").FullName;
    private Process unit, server;

    public FirmwareTests()
    {
        port = Path.Combine(folder, "ttyACM0");
        // DEVICES_FOLDER is static, so device discovery looks in the temporary folder for as long
        // as the test runs, and Dispose must set it back to /dev.
        DesktopUSBDeviceDiscoverer.DEVICES_FOLDER = folder;
    }

    public void Dispose()
    {
        DesktopUSBDeviceDiscoverer.DEVICES_FOLDER = "/dev";
        Environment.SetEnvironmentVariable("TALMELIA_VERSION_CHECK_URL", null);
        foreach (var p in new[] { unit, server })
        {
            // A test that started neither process leaves both fields null, which the ?. skips.
            p?.Kill(true);
            p?.WaitForExit();
        }
    }

    /// <summary>The update server stand-in offering the files in the firmware folder.</summary>
    private void StartServer()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        // Binding port 0 lets the system pick a free port; the listener is stopped so the server
        // can take it. This local port shadows the field holding the unit's path.
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The reports folder lies inside the firmware folder, but the server lists only *.bin
        // files at the top of that folder, so it never enters the manifest.
        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "WebServer.dll")}\" --port {port} --firmware \"{firmware}\" --reports \"{Path.Combine(firmware, "reports")}\"") { RedirectStandardError = true });
        // The server prints this line after its listener has started, so requests made after it
        // are answered.
        Assert.StartsWith("Web server stand-in on", server.StandardError.ReadLine());
        Environment.SetEnvironmentVariable("TALMELIA_VERSION_CHECK_URL", $"http://127.0.0.1:{port}/software/versions");
    }

    /// <summary>A firmware file on the server, named as the server reads it.</summary>
    private byte[] OnServer(string name, int length)
    {
        var image = Image(length);
        File.WriteAllBytes(Path.Combine(firmware, name), image);
        return image;
    }

    private void StartUnit(string options = "")
    {
        unit = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ControlUnit.Usb.dll")}\" {port} {options}") { RedirectStandardError = true });
        Assert.StartsWith("Control unit stand-in on", unit.StandardError.ReadLine());
    }

    /// <summary>The image the unit stand-in saved on its bootloader's reset.</summary>
    private async Task<byte[]> SavedImage()
    {
        const string SAVED = "Flashed image saved to ";
        string line;
        // Skips all other error lines. Each read gives up with a TimeoutException after 30
        // seconds, so a unit that never saves fails the test instead of hanging it.
        while (!(line = await unit.StandardError.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30))).StartsWith(SAVED)) { }
        return File.ReadAllBytes(line.Substring(SAVED.Length));
    }

    private static byte[] Image(int length)
    {
        var image = new byte[length];
        // Seeding with the length makes the same length give the same bytes on every run.
        new Random(length).NextBytes(image);
        image[^1] = 0x5A; // an image ends where its last byte is not the erased 0xFF
        return image;
    }

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// Finds the button by its exact text among the controls of the given carousel page; Single
    /// fails if there is none or more than one.
    /// </summary>
    private static Button PageButton(Control dialog, int page, string text) =>
        ((Control)dialog.FindControl<Carousel>("CarouselSlides").Items[page]).GetLogicalDescendants().OfType<Button>().Single(b => (string)b.Content == text);

    /// <summary>Waits for the message the dialog ends with.</summary>
    private static async Task<string> Message(Window window)
    {
        await Link.Until(() => window.GetVisualDescendants().OfType<MessageDialog>().Any());
        // Every TextBlock of the dialog is joined, the icon glyph and the message among them.
        // Callers check with Contains, so the extra text does not matter.
        return string.Join("\n", window.GetVisualDescendants().OfType<MessageDialog>().Single().GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
    }

    /// <summary>The upgrade dialog once its file picker has returned a file, as LocalSource_Click leaves it.</summary>
    private class LocalFileUpgradeDialog(SparkDevice device, byte[] file) : FirmwareUpgradeDialogUsb(AppState.MainView, device)
    {
        public void FileChosen()
        {
            FirmwareFileData = file;
            SourceType = FirmwareSourceType.LOCAL;
        }
    }

    [AvaloniaFact]
    public async Task UpgradeFromALocalFileFlashesTheRunningUnitThroughItsBootloader()
    {
        StartUnit();
        var window = Link.ShowMainWindow();
        try
        {
            var image = Image(10000);
            var dialog = new LocalFileUpgradeDialog(await Link.Connect(Defines.InterfaceType.USB, new SparkDevice(port)), image);
            _ = AppState.MainView.OpenDialog(dialog);
            // Runs the queued UI jobs so the dialog is set up before the file is set and the
            // button clicked.
            Dispatcher.UIThread.RunJobs();
            dialog.FileChosen();
            Click(PageButton(dialog, 1, "Understood, continue!"));

            Assert.Contains(l18n.Resources.YourTalmeLiaHasBeenUpgraded, await Message(window));
            // The saved image must equal the 10000 bytes sent, byte for byte.
            Assert.Equal(image, await SavedImage());
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task ACrcMismatchEndsTheUpgradeWithAnErrorAndPageZeroUnwritten()
    {
        // The unit runs inside this process so the test can reach its bootloader's flash. The test
        // waits for its port file before going on.
        using var usb = new UsbUnit(port, true);
        _ = Task.Run(usb.Run);
        await Link.Until(() => File.Exists(port));
        var updater = new FirmwareUpdaterSAMDUsb { EnterBootloader = false };
        // Continuations run asynchronously, so the awaiting test does not resume inside the
        // updater's UpdateFinished handler.
        var finished = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        var image = Image(5000);
        // A flash byte of the first block written does not hold what was written.
        updater.UpdateProgressed += (_, p) => usb.Bootloader.Flash[SamBaMonitor.APPLICATION_START + 64] = (byte)~image[64];
        updater.UpdateFinished += (_, e) => finished.TrySetResult(e.Error);
        updater.Configure(new SparkDevice(port), image);
        updater.Start();

        Assert.Contains("CRC validation failed", (await finished.Task.WaitAsync(TimeSpan.FromSeconds(30))).Message);
        // After the failure, the 64 bytes from the application start must still read 0xFF.
        Assert.All(usb.Bootloader.Flash[SamBaMonitor.APPLICATION_START..(SamBaMonitor.APPLICATION_START + 64)], b => Assert.Equal(0xFF, b));
    }

    [AvaloniaFact]
    public async Task UpgradeFromTheServerFlashesItsLatestFirmwareForTheUnitsRevision()
    {
        StartUnit();
        // Revision 13 offers a higher version, but the unit's revision picks the 12000-byte
        // revision 9 file, which is the image expected.
        var image = OnServer("elreto_9_3.3.0.bin", 12000);
        OnServer("elreto_13_3.4.0.bin", 3000);
        StartServer();
        var window = Link.ShowMainWindow();
        try
        {
            var dialog = new FirmwareUpgradeDialogUsb(AppState.MainView, await Link.Connect(Defines.InterfaceType.USB, new SparkDevice(port)));
            _ = AppState.MainView.OpenDialog(dialog);
            Dispatcher.UIThread.RunJobs();
            Click(PageButton(dialog, 0, "Download latest version"));
            // Waits for the carousel to reach page 1 after the download before clicking that
            // page's continue button.
            await Link.Until(() => dialog.FindControl<Carousel>("CarouselSlides").SelectedIndex == 1);
            Click(PageButton(dialog, 1, "Understood, continue!"));

            Assert.Contains(l18n.Resources.YourTalmeLiaHasBeenUpgraded, await Message(window));
            Assert.Equal(image, await SavedImage());
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task RestoreFlashesAUnitFoundInItsBootloaderWithTheChosenModelsFirmware()
    {
        StartUnit("--bootloader");
        var image = OnServer("elreto_9_3.3.0.bin", 9000);
        StartServer();
        var window = Link.ShowMainWindow();
        try
        {
            var dialog = new FirmwareRecoverDialog(AppState.MainView);
            _ = AppState.MainView.OpenDialog(dialog);
            Dispatcher.UIThread.RunJobs();
            Click(PageButton(dialog, 0, "Understood, continue!"));
            dialog.FindControl<ComboBox>("ComboModelTypes").SelectedIndex = Array.IndexOf(SparkDevice.GetRecoverableModelTypes(), SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU);
            // The revision combo lists the recoverable revisions in descending order, so revision
            // 9's index is taken from a descending copy.
            dialog.FindControl<ComboBox>("ComboHardwareRevisions").SelectedIndex = SparkDevice.GetRecoverableHwRevisions().OrderDescending().ToList().IndexOf(9);
            Click(PageButton(dialog, 1, "Continue"));

            Assert.Contains(l18n.Resources.YourTalmeLiaHasBeenRestored, await Message(window));
            Assert.Equal(image, await SavedImage());
        }
        finally
        {
            // Only the window is closed: this test never connects through Link.
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task TheNewFirmwareBannerGoesWithTheUnitAndItsUpgradeNeedsAConnectedUnit()
    {
        var window = Link.ShowMainWindow();
        try
        {
            await Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());
            Dispatcher.UIThread.RunJobs();
            var banner = AppState.MainView.FindControl<Border>("LayoutNewUnitFirmware");
            // As the connected unit's firmware check sets it.
            banner.IsVisible = true;
            await Link.Disconnect();
            await Link.Until(() => !banner.IsVisible);

            // A check that ends after the disconnect shows it again: its Upgrade has no unit to take.
            banner.IsVisible = true;
            // The banner's button is clicked while another view is current, so the assertions can
            // tell that nothing navigated or opened a dialog.
            var view = new Views.Datalogger.DataloggerViewerView();
            AppState.MainView.Navigate(view);
            Click(banner.GetLogicalDescendants().OfType<Button>().Single());
            Dispatcher.UIThread.RunJobs();
            Assert.Same(view, AppState.MainView.GetCurrentView());
            Assert.Null(AppState.MainView.GetCurrentDialog());
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task TheManifestIsLookedUpByTypeAndHardwareRevisionAndRevisionZeroTakesTheLast()
    {
        OnServer("elreto_9_3.2.14.bin", 100);
        OnServer("elreto_9_3.3.0.bin", 100);
        OnServer("elreto_13_3.4.1.bin", 100);
        OnServer("talmelia_9_1.6.0.bin", 100);
        StartServer();
        var elreto = SparkDevice.SparkModelType.TALMELIA_ELRETO_B_ECU;

        // 3002014 is 3.2.14 packed. On revision 9 the newest file is 3.3.0, build 3003000, so the
        // check reports a new version.
        var rev9 = await VersionChecker.CheckFirmwareVersionAsync(elreto, 3002014, 9);
        Assert.Equal((3003000u, "3.3.0", true), (rev9.LatestVersionBuild, rev9.LatestVersionString, rev9.IsNewVersion));
        Assert.EndsWith("/elreto_9_3.3.0.bin", rev9.LatestVersionLink);
        // Revision 0 takes the last listed revision; revisions go in ascending order, so 13 and
        // its 3.4.1 win over 9.
        Assert.Equal("3.4.1", (await VersionChecker.CheckFirmwareVersionAsync(elreto, 3002014, 0)).LatestVersionString);
        // TALMELIA_PLUS is looked up under the talmelia type, whose only file, 1.6.0, is returned
        // for a current build of 0.
        Assert.Equal("1.6.0", (await VersionChecker.CheckFirmwareVersionAsync(SparkDevice.SparkModelType.TALMELIA_PLUS, 0, 9)).LatestVersionString);
        // Revision 11 has no entry: the result carries the error instead of throwing and reports
        // no new version.
        var unlisted = await VersionChecker.CheckFirmwareVersionAsync(elreto, 3002014, 11);
        Assert.False(unlisted.IsNewVersion);
        Assert.Contains("Unsupported Hardware revision", unlisted.Error.Message);

        // A server that does not answer is a network error, which the dialogs tell as such.
        server.Kill(true);
        server.WaitForExit();
        // After the kill, the failure comes back as an HttpRequestException in the result's Error
        // rather than being thrown.
        Assert.IsType<HttpRequestException>((await VersionChecker.CheckFirmwareVersionAsync(elreto, 3002014, 9)).Error);
    }
}
