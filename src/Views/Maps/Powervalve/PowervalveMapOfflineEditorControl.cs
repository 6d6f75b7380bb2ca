/*
 * Edits powervalve maps stored in the local database, built on the shared powervalve map editor
 * base. The constructor binds a selectable-maps model to the layout menu, and RefreshMapsViewModel
 * fills it with stored maps, newest first, followed by one trailing "add new" entry. Every
 * property change on that model runs the selection handler, which either cancels the change, opens
 * the create dialog, loads and remembers the chosen map, or clears the editor. GetMenuOptionsItems
 * builds the save, restore, copy, paste and delete actions. SaveMap writes the map's RPM and
 * aperture data back by id and resets the changed flag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Material.Icons;
using Material.Icons.Avalonia;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Data.Entities;
using TalmeLia.l18n;
using TalmeLia.Models.Maps;
using TalmeLia.Properties;
using TalmeLia.Views.Dialogs.Maps;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace TalmeLia.Views.Maps.Powervalve;

internal class PowervalveMapOfflineEditorControl : PowervalveMapEditorControl
{
    /// <summary>
    /// Assigned only in GetMenuOptionsItems, so the submenu handler below depends on the menu items
    /// having been built.
    /// </summary>
    private MenuItem MenuItemPaste;
    private MapsViewModel _selectableMapsViewModel;

    public PowervalveMapOfflineEditorControl()
    {
        _selectableMapsViewModel = new MapsViewModel();
        _selectableMapsViewModel.PropertyChanged += SelectableMapsViewModel_SelectionChanged;
        LayoutMenu.DataContext = _selectableMapsViewModel;

        // Re-evaluated each time the root menu opens, so Paste is enabled only while CopiedMap
        // holds a map.
        LayoutMenu.RootMenuItem.SubmenuOpened += (a, b) =>
        {
            MenuItemPaste.IsEnabled = CopiedMap != null;
        };
    }

    protected override void OnInitialized()
    {
        // Skips the database read when the control is shown in the designer.
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            RefreshMapsViewModel();
        }
    }

    public void RefreshMapsViewModel()
    {
        // Sorting by CreatedAt descending puts the newest stored map first in the list.
        var maps = App.LOCAL_DB.GetStoredPowervalveMaps()
            .OrderByDescending(s => s.CreatedAt)
            .ToList();

        _selectableMapsViewModel.SelectableMaps.Clear();

        foreach (var map in maps)
        {
            var item = new SelectableLocalMapItem(map.Id, map.Name);
            _selectableMapsViewModel.SelectableMaps.Add(item);
        }

        // The add entry always goes last. After a delete, FirstOrDefault then yields the newest
        // remaining map, or this entry when no maps are left.
        _selectableMapsViewModel.SelectableMaps.Add(new SelectableAddNewMapItem());
    }

    private async void SelectableMapsViewModel_SelectionChanged(object sender, PropertyChangedEventArgs e)
    {
        // Lets the view model suppress one change, such as its own selection reset, without
        // reloading a map.
        if (SelectableMapsViewModel.SkipNextChange)
        {
            return;
        }

        // When HandleChanged reports true, the selection is reverted and no map is loaded.
        if (await HandleChanged())
        {
            SelectableMapsViewModel.CancelSelection();
            return;
        }

        if (SelectableMapsViewModel.SelectedMapItem is SelectableAddNewMapItem)
        {
            // On OK, the dialog's Data carries the newly stored map.
            DialogResult result = await AppState.MainView.OpenDialog(new CreateLocalPowervalveMapDialog(AppState.MainView), null);

            if (result.Type == DialogResult.ResultType.OK)
            {
                LocalPowervalveMap createdMap = result.Data as LocalPowervalveMap;

                // The list is rebuilt before opening so that the new map already has an entry to
                // select.
                RefreshMapsViewModel();
                OpenMap(createdMap.Id);
            }
            else
            {
                // Moves the selection off the add entry when the dialog is dismissed.
                SelectableMapsViewModel.CancelSelection();
            }
        }
        else if (SelectableMapsViewModel.SelectedMapItem != null)
        {
            long mapId = SelectableMapsViewModel.SelectedMapItem.MapId;
            SelectedMap = App.LOCAL_DB.GetStoredPowervalveMap(mapId);

            // Stores the id in user settings so the map can be found again later.
            Settings.Default.LastOpenedLocalPowervalveMapId = mapId;
            Settings.Default.Save();

            RefreshMapEditor();
        }
        else
        {
            // A null selection leaves the editor with no map, which shows the no-map layout.
            SelectedMap = null;

            RefreshMapEditor();
        }
    }

    protected override List<MenuItem> GetMenuOptionsItems()
    {
        List<MenuItem> items = [];

        MenuItemSave = new MenuItem
        {
            Header = l18n.Resources.SaveMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.Floppy }
        };

        MenuItemSave.Click += MenuItemSave_Click;
        items.Add(MenuItemSave);

        MenuItem menuItemRestore = new MenuItem
        {
            Header = l18n.Resources.RestoreMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.Restore }
        };

        menuItemRestore.Click += MenuItemRestore_Click;
        items.Add(menuItemRestore);

        MenuItem menuItemCopy = new MenuItem
        {
            Header = l18n.Resources.Copy,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentCopy }
        };

        menuItemCopy.Click += (a, b) =>
        {
            CopyMap();
        };

        items.Add(menuItemCopy);

        MenuItemPaste = new MenuItem
        {
            Header = l18n.Resources.Paste,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentPaste }
        };

        MenuItemPaste.Click += (a, b) =>
        {
            PasteMap();
        };
        items.Add(MenuItemPaste);

        MenuItem menuItemDelete = new MenuItem
        {
            Header = l18n.Resources.DeleteMap,
            Icon = new MaterialIcon() { Kind = MaterialIconKind.Delete }
        };

        menuItemDelete.Click += MenuItemDelete_Click;
        items.Add(menuItemDelete);

        return items;
    }

    private void MenuItemSave_Click(object sender, RoutedEventArgs e)
    {
        SaveMap();
    }

    /// <summary>
    /// Returns early when the host view reports that it handled the command result. Otherwise the
    /// loading dialog is hidden and the message is shown, posted to the UI thread.
    /// </summary>
    private void MapSaved(object sender, CommandProcessor<TalmeLia.Communication.Protocol.Processor.CommandResultData>.CommandCompletedEventArgs e)
    {
        if (HostView.HandleCommandProcessorResult(e))
        {
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView?.HideLoadingDialog();
            AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenSaved);
        });
    }

    private async void MenuItemRestore_Click(object sender, RoutedEventArgs e)
    {
        RestoreMap();
    }

    private async void MenuItemDelete_Click(object sender, RoutedEventArgs e)
    {
        DialogResult dialogResult = await AppState.MainView.OpenDialog(new MessageDialog(
            AppState.MainView,
            l18n.Resources.DoYouReallyWantToDeleteMap,
            MessageDialog.DialogIcon.Question,
            MessageDialog.DialogButtonType.Yes,
            MessageDialog.DialogButtonType.Cancel
        ), null);

        if (dialogResult.Type == DialogResult.ResultType.Yes)
        {
            // The map is removed by the SelectedMap instance, and then the list is rebuilt from
            // the database.
            App.LOCAL_DB.DeletePowervalveMap(SelectedMap as LocalPowervalveMap);

            RefreshMapsViewModel();

            // With no maps left, this is the add entry and its MapId is -1.
            SelectableMapItem firstMap = SelectableMapsViewModel.SelectableMaps.FirstOrDefault();
            OpenMap(firstMap.MapId);
        }
    }

    protected override Control GetNoMapLayout()
    {
        StackPanel panel = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Vertical,
            Spacing = 20,
        };

        panel.Children.Add(new TextBlock
        {
            Text = l18n.Resources.PleaseSelectAMapOrCreate,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
        });

        Button buttonCreate = new Button()
        {
            Content = l18n.Resources.CreateMap,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
        };
        buttonCreate.Click += ButtonCreate_Click;
        panel.Children.Add(buttonCreate);

        return panel;
    }

    private void ButtonCreate_Click(object sender, RoutedEventArgs e)
    {
        // Selecting the add entry, rather than opening the dialog here, sends creation through the
        // same selection handler as the menu.
        SelectableMapsViewModel.SelectedMapItem = SelectableMapsViewModel.SelectableMaps.FirstOrDefault(m => m is SelectableAddNewMapItem);
    }

    protected override void SaveMap()
    {
        // Only RPM and AperturePercent are written, keyed by the map id, so the name is left
        // unchanged.
        App.LOCAL_DB.UpdatePowervalveMap(SelectedMap.Id, SelectedMap.RPM, SelectedMap.AperturePercent);

        AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenSaved);
        // The changed flag is reset only after the database write has completed.
        SetChanged(false);
    }

    /// <summary>
    /// Gives the base editor the model that this control builds from the local database.
    /// </summary>
    protected override MapsViewModel SelectableMapsViewModel => _selectableMapsViewModel;

    /// <summary>
    /// List entry for one stored map, shown by its name, which ToString returns.
    /// </summary>
    private class SelectableLocalMapItem : SelectableMapItem
    {
        private string Name { get; }

        public SelectableLocalMapItem(long mapId, string name) : base(mapId)
        {
            Name = name; 
        }

        public override string ToString()
        {
            return Name;
        }
    }

    private class SelectableAddNewMapItem : SelectableMapItem
    {
        /// <summary>
        /// The -1 id matches no stored map. The selection handler recognises this entry by its
        /// type, not by this id.
        /// </summary>
        public SelectableAddNewMapItem() : base(-1)
        {
        }

        public override string ToString()
        {
            return $"{l18n.Resources.AddNewMap}...";
        }
    }
}
