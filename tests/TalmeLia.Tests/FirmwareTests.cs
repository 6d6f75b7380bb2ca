using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlUnit.Usb;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Models;
using TalmeLia.ViewModels;
using TalmeLia.Views;
using TalmeLia.Views.Dialogs;

namespace TalmeLia.Tests;

/// <summary>
/// Firmware over USB: the program's own updater, driven by the upgrade and restore dialogs, against
/// the USB unit stand-in and its bootloader (stubs/ControlUnit.Usb) on a pseudo-terminal.
/// </summary>
public class FirmwareTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("talmelia-tty").FullName;
    private readonly string port;
    private Process unit;

    public FirmwareTests()
    {
        port = Path.Combine(folder, "ttyACM0");
        DesktopUSBDeviceDiscoverer.DEVICES_FOLDER = folder;
    }

    public void Dispose()
    {
        DesktopUSBDeviceDiscoverer.DEVICES_FOLDER = "/dev";
        unit?.Kill(true);
        unit?.WaitForExit();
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
        while (!(line = await unit.StandardError.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30))).StartsWith(SAVED)) { }
        return File.ReadAllBytes(line.Substring(SAVED.Length));
    }

    private static byte[] Image(int length)
    {
        var image = new byte[length];
        new Random(length).NextBytes(image);
        image[^1] = 0x5A; // an image ends where its last byte is not the erased 0xFF
        return image;
    }

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static Button PageButton(Control dialog, int page, string text) =>
        ((Control)dialog.FindControl<Carousel>("CarouselSlides").Items[page]).GetLogicalDescendants().OfType<Button>().Single(b => (string)b.Content == text);

    /// <summary>Waits for the message the dialog ends with.</summary>
    private static async Task<string> Message(Window window)
    {
        await Link.Until(() => window.GetVisualDescendants().OfType<MessageDialog>().Any());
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
        var window = new MainWindow { DataContext = new MainViewModel() };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        try
        {
            var image = Image(10000);
            var dialog = new LocalFileUpgradeDialog(await Link.Connect(Defines.InterfaceType.USB, new SparkDevice(port)), image);
            _ = AppState.MainView.OpenDialog(dialog);
            Dispatcher.UIThread.RunJobs();
            dialog.FileChosen();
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
    public async Task ACrcMismatchEndsTheUpgradeWithAnErrorAndPageZeroUnwritten()
    {
        using var usb = new UsbUnit(port, true);
        _ = Task.Run(usb.Run);
        await Link.Until(() => File.Exists(port));
        var updater = new FirmwareUpdaterSAMDUsb { EnterBootloader = false };
        var finished = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        var image = Image(5000);
        // A flash byte of the first block written does not hold what was written.
        updater.UpdateProgressed += (_, p) => usb.Bootloader.Flash[SamBaMonitor.APPLICATION_START + 64] = (byte)~image[64];
        updater.UpdateFinished += (_, e) => finished.TrySetResult(e.Error);
        updater.Configure(new SparkDevice(port), image);
        updater.Start();

        Assert.Contains("CRC validation failed", (await finished.Task.WaitAsync(TimeSpan.FromSeconds(30))).Message);
        Assert.All(usb.Bootloader.Flash[SamBaMonitor.APPLICATION_START..(SamBaMonitor.APPLICATION_START + 64)], b => Assert.Equal(0xFF, b));
    }
}
