/*
 * Shows the unit's static timing angle and one button per timing map stored on it, both read from
 * the connected device each time the screen is entered. A map button opens TimingMapEditorView for
 * that id, with "DEVICE" as the map source. Setting the static timing goes through
 * SetBaseTimingDialog and a ChangeFixedAdvanceCommandProcessor, after which the angle text is read
 * again from the device state.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Views.Dialogs.Maps;
using SparkLibrary.NET.Dialogs;

using SparkModels = TalmeLia.Models;

namespace TalmeLia.Views.Maps.Timing;

/// <summary>
/// Screen for the timing maps on the unit and the static timing.
/// </summary>
public partial class TimingMapsView : BaseView
{
    public TimingMapsView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.TimingMaps;
    }

    public override void OnEntered()
    {
        base.OnEntered();
        if (AppState.ConnectedDevice == null)
            return;
        // Both updates read AppState.ConnectedDevice with !, so they run only after the null check
        // above.
        UpdateStaticTiming();
        UpdateAvailableMaps();
    }

    private void UpdateStaticTiming()
    {
        decimal staticAngle = AppState.ConnectedDevice!.State.StaticTimingAngle;
        // Example: an angle of 12.5 is formatted with one decimal as "12.5", and a degree sign is
        // appended after the localized text.
        TextStaticTiming.Text = string.Format(l18n.Resources.StaticTimingEqualValue, staticAngle.ToString("F1", App.FLOAT_FORMAT_1)) + "°";
    }

    private void UpdateAvailableMaps()
    {
        SparkModels.SparkDevice device = AppState.ConnectedDevice!;
        uint activeMapId = device.State.CurrentMapIds[SparkModels.Maps.MapType.MAP_TIMING];
        uint mapCount = device.GetMapsCount(SparkModels.Maps.MapType.MAP_TIMING);
        // The buttons are rebuilt from scratch on every entry, so a changed map count or a new
        // active map shows up when the screen is entered again.
        GridMaps.Children.Clear();
        // Map ids are 1-based: id 0 stands for no timing map.
        for (uint mapId = 1; mapId <= mapCount; mapId++)
        {
            Button buttonMap = new Button();
            // Tag holds the id as a boxed uint, which ButtonMap_Click unboxes with a uint cast.
            buttonMap.Tag = mapId;
            buttonMap.Name = "ButtonMap_" + mapId;
            buttonMap.Click += ButtonMap_Click;
            // Example: with 3 maps and active id 2, buttons 1 to 3 are made, and only button 2
            // gets the ActiveMap class and the active label.
            if (activeMapId == mapId)
            {
                buttonMap.Classes.Add("ActiveMap");
                buttonMap.Content = string.Format(l18n.Resources.MapIdActive, mapId.ToString()).ToUpper();
            }
            else
            {
                buttonMap.Content = string.Format(l18n.Resources.MapId, mapId.ToString()).ToUpper();
            }
            GridMaps.Children.Add(buttonMap);
        }
    }

    private void ButtonMap_Click(object? sender, RoutedEventArgs e)
    {
        uint mapId = (uint)(sender as Button)!.Tag!;
        Navigate(new TimingMapEditorView(new Dictionary<string, object>() {
            { TimingMapEditorView.PARAM_KEY_MAPID, mapId },
            { TimingMapEditorView.PARAM_KEY_MAPSOURCE, "DEVICE" }
        }));
    }

    private async void ButtonSetStaticTiming_Click(object? sender, RoutedEventArgs e)
    {
        SparkModels.SparkDevice? device = AppState.ConnectedDevice;
        if (device == null)
            return;
        // The dialog starts from the unit's current static angle.
        DialogResult dialogResult = await AppState.MainView!.OpenDialog(new SetBaseTimingDialog(AppState.MainView!, device.State.StaticTimingAngle));
        // A dialog closed without SET sends nothing.
        if (dialogResult.Type != DialogResult.ResultType.OK || dialogResult.Data is not decimal advance)
            return;

        // This is hidden again in StaticTiming_CommandCompleted.
        AppState.MainView?.ShowLoadingDialog();
        ChangeFixedAdvanceCommandProcessor commandProcessor = new ChangeFixedAdvanceCommandProcessor(advance);
        commandProcessor.CommandCompleted += StaticTiming_CommandCompleted;
        commandProcessor.Start();
    }

    private void StaticTiming_CommandCompleted(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        // When HandleCommandProcessorResult reports the result as handled, nothing further runs
        // here.
        if (HandleCommandProcessorResult(e))
            return;
        Dispatcher.UIThread.Post(() => {
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied, MainView.SnackBarType.Good);
            // The angle text is refreshed from the device state after the command completes.
            UpdateStaticTiming();
        });
    }
}
