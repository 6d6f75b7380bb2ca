using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(TalmeLia.Tests.TestApp))]

namespace TalmeLia.Tests;

/// <summary>
/// The program's own App on Avalonia's headless platform, started as Program starts it.
/// </summary>
public static class TestApp
{
    [ModuleInitializer]
    internal static void KeepTestDataApart()
    {
        // The app keeps its database and settings under the user's config folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("talmelia-tests").FullName);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .AfterSetup(_ => Program.Startup());
}
