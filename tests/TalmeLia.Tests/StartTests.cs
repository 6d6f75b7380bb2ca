using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using TalmeLia.ViewModels;
using TalmeLia.Views;

namespace TalmeLia.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void MainWindowShowsTheDeviceViewOfferingToConnect()
    {
        var window = new MainWindow { DataContext = new MainViewModel() };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        var main = window.GetVisualDescendants().OfType<MainView>().Single();
        var device = Assert.IsType<ConnectedDeviceView>(main.GetCurrentView());
        Assert.True(device.FindControl<StackPanel>("LayoutNotConnected").IsVisible);
        Assert.False(device.FindControl<StackPanel>("LayoutConnected").IsVisible);
        Assert.Same(main, AppState.MainView);
        window.Close();
    }
}
