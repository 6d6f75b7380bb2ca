/*
 * Tests the USB link against a separate unit process serving a pseudo-terminal in a temporary
 * folder. The constructor starts that process and waits for its banner. It then points the static
 * DesktopUSBDeviceDiscoverer.DEVICES_FOLDER at the folder, and Dispose sets it back to "/dev" and
 * ends the process. One test connects through the connect wizard and checks that the local
 * database remembers the device until a clean disconnect. The other kills the unit and expects a
 * disconnect event carrying an error.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TalmeLia.Models;
using TalmeLia.Views;
using TalmeLia.Views.Dialogs.DeviceConnect;

namespace TalmeLia.Tests;

/// <summary>
/// The USB link: the unit stand-in on a real pseudo-terminal (stubs/ControlUnit.Usb, with socat),
/// found by the program's discoverer and reached through its serial-port communicator.
/// </summary>
public class UsbLinkTests : IDisposable
{
    /// <summary>
    /// A separate temporary folder per test instance, so the device path does not collide between
    /// tests.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("talmelia-tty").FullName;
    private readonly string port;
    private readonly Process unit;

    public UsbLinkTests()
    {
        // The path is passed to the unit process and later compared with the connected device's
        // address.
        port = Path.Combine(folder, "ttyACM0");
        unit = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ControlUnit.Usb.dll")}\" {port}") { RedirectStandardError = true });
        // ReadLine blocks until the unit prints its banner, so the device exists before the
        // discoverer looks.
        Assert.StartsWith("Control unit stand-in on", unit.StandardError.ReadLine());
        // DEVICES_FOLDER is static, so every test's discoverer scans this folder until Dispose
        // restores it.
        DesktopUSBDeviceDiscoverer.DEVICES_FOLDER = folder;
    }

    public void Dispose()
    {
        DesktopUSBDeviceDiscoverer.DEVICES_FOLDER = "/dev";
        unit.Kill(true);
        unit.WaitForExit();
    }

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task ConnectWizardFindsTheUnitConnectsAndACleanDisconnectForgetsIt()
    {
        var window = Link.ShowMainWindow();
        var deviceView = Assert.IsType<ConnectedDeviceView>(AppState.MainView.GetCurrentView());
        try
        {
            deviceView.OpenConnectDialog();
            // Runs the queued UI jobs so the wizard is in the visual tree before Single looks for
            // it.
            Dispatcher.UIThread.RunJobs();
            var wizard = window.GetVisualDescendants().OfType<DeviceConnectUsb>().Single();
            Click(wizard.FindControl<Button>("ButtonStep1_Connect"));

            // Waits until the connection has been recorded in the local database, then checks the
            // address, the firmware and the stored device.
            await Link.Until(() => App.LOCAL_DB.GetLastKnownDevice() != null);
            Assert.Equal(port, AppState.ConnectedDevice.Address);
            Assert.Equal("3.2.14", AppState.ConnectedDevice.FirmwareVersion);
            Assert.Equal(port, App.LOCAL_DB.GetLastKnownDevice().Address);

            Click(deviceView.FindControl<Button>("ButtonDisconnect"));
            // A clean disconnect must clear the last known device, not just drop the link.
            await Link.Until(() => App.LOCAL_DB.GetLastKnownDevice() == null);
            Assert.Null(AppState.ConnectedDevice);
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task StoppingTheUnitDropsTheLinkWithAnError()
    {
        await Link.Connect(Defines.InterfaceType.USB, new SparkDevice(port));
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline in the
        // thread that raises the event.
        var dropped = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult ignores any further events after the first.
        EventHandler<AppState.DeviceDisconnectedEventArgs> onDisconnected = (_, e) => dropped.TrySetResult(e.Error);
        AppState.DeviceDisconnected += onDisconnected;
        try
        {
            unit.Kill(true);
            // WaitAsync throws if no disconnect arrives within ten seconds. The event's error must
            // be non-null.
            Assert.NotNull(await dropped.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Null(AppState.ConnectedDevice);
        }
        finally
        {
            // Unhooking stops later disconnects in other tests from reaching this test's
            // completion source.
            AppState.DeviceDisconnected -= onDisconnected;
            await Link.Disconnect();
        }
    }
}
