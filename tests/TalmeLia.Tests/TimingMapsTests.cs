/*
 * Tests parts of the Timing maps screen on the demo unit. The static timing angle must persist
 * across a reconnect. A clear that fails must still let the next clear be asked. The
 * map-to-replace dialog must fit five maps into its grid. The demo unit keeps its state between
 * connections, so the first test writes its 20° value back. The clear test drives the real editor
 * view through its menu and message dialogs.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Views.Dialogs.Maps;
using TalmeLia.Views.Maps.Timing;

namespace TalmeLia.Tests;

/// <summary>
/// The static timing job of the Timing maps screen, through its processor on the demo unit, the
/// map editor's clear, and the dialog that picks a map to replace.
/// </summary>
public class TimingMapsTests
{
    /// <summary>
    /// Each call connects a new demo device object, so the reconnect check reads its value from the
    /// unit again.
    /// </summary>
    private static Task<SparkDevice> ConnectDemo() => Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());

    [AvaloniaFact]
    public async Task StaticTimingIsSetAndTheUnitKeepsItAcrossAReconnect()
    {
        await ConnectDemo();
        try
        {
            // A null Error means the processor's command succeeded.
            Assert.Null((await Link.Run(new ChangeFixedAdvanceCommandProcessor(22.5m))).Error);
            Assert.Equal(22.5m, AppState.ConnectedDevice.State.StaticTimingAngle);
            await Link.Disconnect();
            Assert.Equal(22.5m, (await ConnectDemo()).State.StaticTimingAngle);
        }
        finally
        {
            // The unit outlives the test: the demo's 20° goes back for the other tests.
            await Link.Run(new ChangeFixedAdvanceCommandProcessor(20m));
            // Disconnects only after the angle has been written back, since the write needs the
            // link.
            await Link.Disconnect();
        }
    }

    [AvaloniaFact]
    public async Task AClearThatFailsLeavesTheNextClearToBeAsked()
    {
        var window = Link.ShowMainWindow();
        try
        {
            await ConnectDemo();
            // Map 1 is requested as a uint, with "DEVICE" as its source.
            var view = new TimingMapEditorView(new() { { TimingMapEditorView.PARAM_KEY_MAPID, 1u }, { TimingMapEditorView.PARAM_KEY_MAPSOURCE, "DEVICE" } });
            AppState.MainView.Navigate(view);
            // Single expects exactly one loading overlay. The clear is only used once it is hidden
            // and the view is loaded.
            await Link.Until(() => view.IsLoaded && !window.GetVisualDescendants().OfType<Views.Controls.LoadingOverlay>().Single().IsVisible);
            // The clear item is found by its header, which must equal the localized ClearMap text.
            var clear = view.FindControl<Control>("EditorOnline").GetVisualDescendants().OfType<Views.Controls.MapEditorMenuControl>().Single()
                .MenuItemsSource.OfType<MenuItem>().Single(m => l18n.Resources.ClearMap.Equals(m.Header));
            // Clicks clear, runs the UI jobs, and reports whether a message dialog is now showing
            // as the confirmation.
            bool Asked()
            {
                clear.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                Dispatcher.UIThread.RunJobs();
                return AppState.MainView.GetCurrentDialog() is MessageDialog;
            }

            // The link drops, so the clear fails on sending.
            await Link.Disconnect();
            Assert.True(Asked());
            ((MessageDialog)AppState.MainView.GetCurrentDialog()).GetVisualDescendants().OfType<Button>().Single(b => "YES".Equals(b.Content)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Waits for the communication error message that the failed send must produce.
            await Link.Until(() => AppState.MainView.GetCurrentDialog() is MessageDialog d && d.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == l18n.Resources.ThereWasAnErrorCommunicating));
            AppState.MainView.CloseCurrentDialog();
            Dispatcher.UIThread.RunJobs();
            // A second click must ask again; the test fails if the failed clear left the item
            // doing nothing.
            Assert.True(Asked());
            AppState.MainView.CloseCurrentDialog();
        }
        finally
        {
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public void TheMapToReplaceDialogPlacesEveryMapOfACountNotDivisibleByTwoOrThree()
    {
        // Five maps: five is not divisible by two or three.
        var grid = new SelectMapToReplaceDialog(null, MapType.MAP_TIMING, 5).FindControl<Grid>("GridMaps");
        Assert.Equal(5, grid.Children.Count);
        // Each button must sit on a row that the grid defines, from 0 up to the last row
        // definition.
        Assert.All(grid.Children, b => Assert.InRange(Grid.GetRow(b), 0, grid.RowDefinitions.Count - 1));
    }
}
