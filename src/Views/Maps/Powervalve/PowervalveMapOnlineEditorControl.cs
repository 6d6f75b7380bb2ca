/*
 * Edits powervalve maps stored on the connected device, downloading a map when the user picks one
 * and writing it back through device commands. Picking a map in the menu's view model starts a
 * show-map command, and its completion handler loads the result into SelectedMap and redraws the
 * editor. The save, save-and-activate and clear actions each start a command processor, show the
 * loading dialog, and hide it in a completion handler. Each completion handler first lets
 * HostView.HandleCommandProcessorResult consume the result and stops if it returns true. Control
 * changes inside the handlers are posted to the UI thread.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.Threading;
using Material.Icons;
using Material.Icons.Avalonia;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Models.Maps;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static TalmeLia.Communication.Protocol.Processor.V1.ShowMapCommandProcessor;

namespace TalmeLia.Views.Maps.Powervalve;

internal class PowervalveMapOnlineEditorControl : PowervalveMapEditorControl
{
    /// <summary>
    /// Kept as a field so the submenu-open handler can enable or disable it; it is assigned in
    /// GetMenuOptionsItems.
    /// </summary>
    MenuItem MenuItemPaste;
    readonly MapsViewModel _selectableMapsViewModel;

    public PowervalveMapOnlineEditorControl() : base()
    {
        _selectableMapsViewModel = new MapsViewModel();
        // The handler runs on every PropertyChanged raised by this view model, not only on
        // selection changes.
        _selectableMapsViewModel.PropertyChanged += SelectableMapsViewModel_SelectionChanged;
        LayoutMenu.DataContext = _selectableMapsViewModel;
        LayoutMenu.RootMenuItem.SubmenuOpened += (a, b) =>
        {
            // Paste is enabled only while a copied map exists, and this is rechecked each time the
            // menu opens.
            MenuItemPaste.IsEnabled = CopiedMap != null;
        };
    }

    protected override void OnInitialized()
    {
        // Skipped in the designer, where no device is connected.
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            RefreshMapsViewModel();
        }
    }

    /// <summary>
    /// Rebuilds the list from the connected device's map count, with IDs starting at 1. For a count
    /// of 3 the items are 1, 2 and 3; a count of 0 leaves the list empty. With no device connected,
    /// the existing list is left as it is.
    /// </summary>
    public void RefreshMapsViewModel()
    {
        var device = AppState.ConnectedDevice;
        if (device == null)
            return;

        _selectableMapsViewModel.SelectableMaps.Clear();
        var mapCount = device.GetMapsCount(MapType.MAP_POWERVALVE);
        for (uint i = 1; i <= mapCount; ++i)
        {
            var selectableMapItem = new SelectableMapItem(i);
            _selectableMapsViewModel.SelectableMaps.Add(selectableMapItem);
        }
    }

    private async void SelectableMapsViewModel_SelectionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes the view model flags for skipping are ignored, so that the reverting done by
        // CancelSelection does not start a download.
        if (SelectableMapsViewModel.SkipNextChange)
            return;

        // When HandleChanged returns true, the current map still has edits to keep, so the
        // selection is put back and nothing is downloaded.
        var keepChanges = await HandleChanged();
        if (keepChanges)
        {
            SelectableMapsViewModel.CancelSelection();
            return;
        }


        if (SelectableMapsViewModel.SelectedMapItem != null)
        {
            var mapId = SelectableMapsViewModel.SelectedMapItem.MapId;
            AppState.MainView?.ShowLoadingDialog();

            // The progress and completion handlers are attached before Start so that no event is
            // missed.
            ShowPowervalveMapCommandProcessor command = new ShowPowervalveMapCommandProcessor((uint)mapId);
            command.CommandProgressed += CommandProgressed;
            command.CommandCompleted += MapDownloaded;
            command.Start();
        }
    }

    /// <summary>
    /// After a download, the map is read from the device state's stored powervalve maps by the ID
    /// in the result, not from the event itself.
    /// </summary>
    protected void MapDownloaded(object sender, CommandProcessor<ShowMapCommandResultData>.CommandCompletedEventArgs e)
    {
        if (HostView.HandleCommandProcessorResult(e))
            return;

        // A MapErrorException means the slot holds no map. The editor still opens the stored
        // entry, and a snack message tells the user the map is empty.
        if (e.Error is MapErrorException)
        {
            Dispatcher.UIThread.Post(() =>
            {
                AppState.MainView?.HideLoadingDialog();
                SelectedMap = AppState.ConnectedDevice.State.StoredPowervalveMaps[e.Result.Map.Id];
                RefreshMapEditor();
                AppState.MainView.ShowSnackMessage(l18n.Resources.ThisMapIsEmpty);
                return;
            });
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView?.HideLoadingDialog();
            SelectedMap = AppState.ConnectedDevice.State.StoredPowervalveMaps[e.Result.Map.Id];
            RefreshMapEditor();
        });
    }

    /// <summary>
    /// Builds six actions in this order: save, save and activate, restore, copy, paste and clear.
    /// MenuItemSave is assigned to the inherited field rather than a local.
    /// </summary>
    protected override List<MenuItem> GetMenuOptionsItems()
    {
        List<MenuItem> menuItems = new List<MenuItem>();

        MenuItemSave = new MenuItem()
        {
            Header = l18n.Resources.SaveMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentSave },
        };
        MenuItemSave.Click += MenuItemSave_Click;
        menuItems.Add(MenuItemSave);

        var menuItemSaveAndLoad = new MenuItem()
        {
            Header = l18n.Resources.SaveAndActivateMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentSaveSettings },
        };
        menuItemSaveAndLoad.Click += MenuItemSaveAndLoad_Click;
        menuItems.Add(menuItemSaveAndLoad);

        var menuItemRestore = new MenuItem()
        {
            Header = l18n.Resources.RestoreMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.LayersRemove },
        };
        menuItemRestore.Click += MenuItemRestore_Click;
        menuItems.Add(menuItemRestore);

        var menuItemCopyMap = new MenuItem()
        {
            Header = l18n.Resources.Copy,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentCopy },
        };
        menuItemCopyMap.Click += (a, b) => { CopyMap(); };
        menuItems.Add(menuItemCopyMap);

        MenuItemPaste = new MenuItem()
        {
            Header = l18n.Resources.Paste,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentPaste },
        };
        MenuItemPaste.Click += (a, b) => { PasteMap(); };
        menuItems.Add(MenuItemPaste);

        var menuItemClear = new MenuItem()
        {
            Header = l18n.Resources.ClearMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.NotificationClearAll },
        };
        menuItemClear.Click += MenuItemClear_Click;
        menuItems.Add(menuItemClear);

        return menuItems;
    }

    private void MenuItemSave_Click(object? sender, RoutedEventArgs e)
    {
        SaveMap();
    }

    private void MenuItemSaveAndLoad_Click(object? sender, RoutedEventArgs e)
    {
        SaveMap(true);
    }

    private void MenuItemRestore_Click(object? sender, RoutedEventArgs e)
    {
        RestoreMap();
    }

    private void MenuItemImport_Click(object? sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// The map is deleted only after the user confirms with Ok; Cancel does nothing.
    /// </summary>
    private async void MenuItemClear_Click(object? sender, RoutedEventArgs e)
    {
        var result = await AppState.MainView.OpenDialog(
            new MessageDialog(
                AppState.MainView,
                l18n.Resources.ThisWillClearAllTheValuesContinue,
                MessageDialog.DialogIcon.Warning,
                MessageDialog.DialogButtonType.Cancel,
                MessageDialog.DialogButtonType.Ok
                ));

        if (result.Type == DialogResult.ResultType.Ok)
        {
            AppState.MainView?.ShowLoadingDialog();

            DeletePowervalveMapCommandProcessor cp = new((uint)SelectedMap.Id);
            cp.CommandCompleted += MapDeleted;
            cp.Start();
        }
    }

    /// <summary>
    /// A plain save, without activating the map afterwards.
    /// </summary>
    protected override void SaveMap()
    {
        SaveMap(false);
    }

    /// <summary>
    /// Sends the selected map's ID, RPM and AperturePercent to the device. The flag picks the
    /// completion handler, so with thenLoad set a load command follows a successful save.
    /// </summary>
    private void SaveMap(bool thenLoad)
    {
        AppState.MainView?.ShowLoadingDialog();

        var command = new CreatePowervalveMapCommandProcessor((uint)SelectedMap.Id, SelectedMap.RPM, SelectedMap.AperturePercent);
        command.CommandProgressed += CommandProgressed;
        if (thenLoad)
            command.CommandCompleted += MapSaved_thenLoad;
        else
            command.CommandCompleted += MapSaved;

        AppState.MainView?.ShowLoadingDialog();

        command.Start();
    }

    private void MapSaved(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        if (HostView.HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            SetChanged(false);
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenSaved);
        });
    }

    /// <summary>
    /// The loading dialog stays open here because the load command still has to run; MapLoaded
    /// hides it.
    /// </summary>
    private void MapSaved_thenLoad(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        if (HostView.HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            // The changed flag is cleared before the map is activated, because the save has
            // already succeeded.
            SetChanged(false);
            var cp = new LoadPowervalveMapCommandProcessor((uint)SelectedMap.Id);
            cp.CommandCompleted += MapLoaded;
            cp.Start();
        });
    }

    private void MapLoaded(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        if (HostView.HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView?.ShowSnackMessage(l18n.Resources.TheMapHasBeenActivated);
        });
    }

    /// <summary>
    /// After a delete, the changed flag is cleared and the same map ID is reopened, so the editor
    /// shows the cleared map from the device.
    /// </summary>
    private void MapDeleted(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        if (HostView.HandleCommandProcessorResult(e))
            return;

        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView?.ShowSnackMessage(l18n.Resources.TheMapHasBeenCleared);
            SetChanged(false);
            OpenMap(SelectedMap.Id);
        });
    }

    /// <summary>
    /// Shown when no map is selected: a vertical panel with a centered prompt.
    /// </summary>
    protected override Control GetNoMapLayout()
    {
        var noDataLayout = new StackPanel()
        {
            Orientation = Orientation.Vertical,
            Spacing = 20
        };
        var messageLabel = new TextBlock();
        messageLabel.Text = l18n.Resources.PleaseSelectAMap;
        messageLabel.HorizontalAlignment = HorizontalAlignment.Center;
        noDataLayout.Children.Add(messageLabel);
        return noDataLayout;
    }

    /// <summary>
    /// Gives the base class access to this control's own view model instance.
    /// </summary>
    protected override MapsViewModel SelectableMapsViewModel => _selectableMapsViewModel;
}
