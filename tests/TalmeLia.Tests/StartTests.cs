/*
 * Opens the main window and checks its starting state: the device view shows its not-connected
 * layout, AppState holds the same MainView, and Utils.GetAllChildren lists each control once.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using TalmeLia.Views;

namespace TalmeLia.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void MainWindowShowsTheDeviceViewOfferingToConnect()
    {
        var window = Link.ShowMainWindow();

        var main = window.GetVisualDescendants().OfType<MainView>().Single();
        var device = Assert.IsType<ConnectedDeviceView>(main.GetCurrentView());
        Assert.True(device.FindControl<StackPanel>("LayoutNotConnected").IsVisible);
        Assert.False(device.FindControl<StackPanel>("LayoutConnected").IsVisible);
        Assert.Same(main, AppState.MainView);
        var all = Utils.GetAllChildren(window);
        Assert.Contains(main, all);
        // Comparing the count with the distinct count fails if any control appears twice in the
        // list.
        Assert.Equal(all.Count, all.Distinct().Count());
        window.Close();
    }
}
