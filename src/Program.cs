using Avalonia;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication;
using TalmeLia.Communication;

namespace TalmeLia;

public class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .AfterSetup(_ => Startup());

    /// <summary>
    /// Runs once before the first window: platform, local database, then one communicator for
    /// each interface the desktop can offer (the demo unit and USB).
    /// </summary>
    public static void Startup()
    {
        App.PLATFORM_SPECIFICS = new DesktopPlatformSpecifics();
        App.LOCAL_DB.Initialize();
        AppState.AddCommunicator(Defines.InterfaceType.SIMULATED, new SimulatedCommunicator(new SimulatedCommunicatorParams()));
        AppState.AddCommunicator(Defines.InterfaceType.USB, new UsbCommunicator(new DeviceCommunicatorParams()));
    }
}
