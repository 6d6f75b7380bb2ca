/*
 * Lets the user edit timing maps kept in the local database, choosing a map from a list of stored
 * maps with an add-new entry at the end. The constructor binds a maps view model to the layout
 * menu, and OnInitialized fills that list from the database, newest first. A change to the
 * selection opens the create dialog, loads the chosen map and remembers its id in settings, or
 * clears the editor. The options menu adds save, restore, copy, paste and delete entries; saving
 * passes the values through FixDangerousValues before writing them, and deleting asks for
 * confirmation first.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Media;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;
using TalmeLia.Data.Entities;
using TalmeLia.Properties;
using TalmeLia.Views.Dialogs.Maps;
using SparkLibrary.NET.Dialogs.Presets;
using SparkLibrary.NET.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static TalmeLia.Views.Maps.Timing.TimingMapEditorControl;
using Math = System.Math;

namespace TalmeLia.Views.Maps.Timing
{
    internal class TimingMapOfflineEditorControl : TimingMapEditorControl
    {
        /// <summary>
        /// Assigned when GetMenuOptionsItems builds the options menu; the submenu-opened handler in
        /// the constructor reads it to toggle its enabled state.
        /// </summary>
        private MenuItem MenuItemPaste;
        /// <summary>
        /// Backing field exposed through the SelectableMapsViewModel override at the end of the
        /// class, which the handlers here read.
        /// </summary>
        private MapsViewModel _selectableMapsViewModel;
        public TimingMapOfflineEditorControl() : base()
        {
            _selectableMapsViewModel = new MapsViewModel();
            // The handler does not check the property name, so every property change raised by the
            // view model reaches it.
            _selectableMapsViewModel.PropertyChanged += SelectableMapsViewModel_SelectionChanged;
            LayoutMenu.DataContext = _selectableMapsViewModel;
            // The paste state is recomputed each time the root menu opens, so a map copied since
            // the last opening is reflected.
            LayoutMenu.RootMenuItem.SubmenuOpened += (a, b) =>
            {
                MenuItemPaste.IsEnabled = CopiedMap != null;
            };
        }

        protected override void OnInitialized()
        {
            // Skips the database query when the control is shown in the designer.
            if (!Avalonia.Controls.Design.IsDesignMode)
            {
                RefreshMapsViewModel();
            }
        }


        public void RefreshMapsViewModel()
        {
            var storedTimingMaps = App.LOCAL_DB.GetStoredTimingMaps()
                .OrderByDescending(s => s.CreatedAt)
                .ToList();
            // The list is rebuilt from scratch, and the add-new entry is always appended last, so
            // an empty database still yields one entry.
            _selectableMapsViewModel.SelectableMaps.Clear();
            foreach (var timingMap in storedTimingMaps)
            {
                var newItem = new SelectableLocalMapItem(timingMap.Id, timingMap.Name);
                _selectableMapsViewModel.SelectableMaps.Add(newItem);
            }
            var addNew = new SelectableAddNewMapItem();
            _selectableMapsViewModel.SelectableMaps.Add(addNew);
        }


        private async void SelectableMapsViewModel_SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Returns early when the view model flags this change to be skipped.
            if (SelectableMapsViewModel.SkipNextChange) return;

            // When HandleChanged returns true, the new selection is reverted and the currently
            // open map stays in the editor.
            if (await HandleChanged())
            {
                SelectableMapsViewModel.CancelSelection();
                return;
            }

            if (SelectableMapsViewModel.SelectedMapItem is SelectableAddNewMapItem)
            {
                // On OK the dialog's Data holds the new LocalTimingMap; the list is refreshed
                // before OpenMap so the new map has an entry to select.
                var dialogResult = await AppState.MainView?.OpenDialog(new Dialogs.Maps.CreateLocalTimingMapDialog(AppState.MainView), null);
                if (dialogResult.Type == DialogResult.ResultType.OK)
                {
                    LocalTimingMap localTimingMap = dialogResult.Data as LocalTimingMap;
                    RefreshMapsViewModel();
                    OpenMap(localTimingMap.Id);
                }
                else
                {
                    // Cancelling reverts the selection so the add-new entry does not stay
                    // selected.
                    SelectableMapsViewModel.CancelSelection();
                }
            }
            else if (SelectableMapsViewModel.SelectedMapItem != null)
            {
                var mapId = SelectableMapsViewModel.SelectedMapItem.MapId;
                SelectedMap = App.LOCAL_DB.GetStoredTimingMap(mapId);

                // The opened map id is written to settings and saved at once.
                Settings.Default.LastOpenedLocalTimingMapId = mapId;
                Settings.Default.Save();

                RefreshMapEditor();
            }
            else
            {
                // With nothing selected, the editor is refreshed with no map.
                SelectedMap = null;
                RefreshMapEditor();
            }
        }



        /// <summary>
        /// Builds the menu in a fixed order: save, restore, copy, paste, delete; only the save and
        /// paste items are kept in fields.
        /// </summary>
        protected override List<Avalonia.Controls.Primitives.TemplatedControl> GetMenuOptionsItems()
        {
            List<Avalonia.Controls.Primitives.TemplatedControl> items = new List<Avalonia.Controls.Primitives.TemplatedControl>();

            MenuItemSave = new MenuItem()
            {
                Header = l18n.Resources.SaveMap,
                Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentSave }
            };
            MenuItemSave.Click += MenuItemSave_Click;
            items.Add(MenuItemSave);

            var menuItemRestore = new MenuItem()
            {
                Header = l18n.Resources.RestoreMap,
                Icon = new MaterialIcon() { Kind = MaterialIconKind.PencilOff }
            };
            menuItemRestore.Click += MenuItemRestore_Click;
            items.Add(menuItemRestore);

            var menuItemCopy = new MenuItem()
            {
                Header = l18n.Resources.Copy,
                Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentCopy }
            };
            menuItemCopy.Click += (a, b) =>
            {
                CopyMap();
            };
            items.Add(menuItemCopy);

            MenuItemPaste = new MenuItem()
            {
                Header = l18n.Resources.Paste,
                Icon = new MaterialIcon() { Kind = MaterialIconKind.ContentPaste }
            };
            MenuItemPaste.Click += (a, b) =>
            {
                PasteMap();
            };
            items.Add(MenuItemPaste);

            var menuItemDelete = new MenuItem()
            {
                Header = l18n.Resources.DeleteMap,
                Icon = new MaterialIcon() { Kind = MaterialIconKind.Delete }
            };
            menuItemDelete.Click += MenuItemDelete_Click;
            items.Add(menuItemDelete);

            return items;
        }


        private void MenuItemSave_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            SaveMap();
        }


        private async void MenuItemRestore_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            RestoreMap();
        }

        private async void MenuItemDelete_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Only a YES answer deletes; any other dialog result leaves the map untouched.
            if ((await AppState.MainView.OpenDialog(new SparkLibrary.NET.Dialogs.Presets.MessageDialog(
                AppState.MainView,
                l18n.Resources.DoYouReallyWantToDeleteMap,
                SparkLibrary.NET.Dialogs.Presets.MessageDialog.DialogIcon.QUESTION,
                new[] { SparkLibrary.NET.Dialogs.Presets.MessageDialog.DialogButtonType.YES,
                    SparkLibrary.NET.Dialogs.Presets.MessageDialog.DialogButtonType.NO }), null)).Type == DialogResult.ResultType.YES)
            {
                // After deleting, the list is rebuilt and its first entry is opened: the newest
                // remaining map, or the add-new entry if none remain.
                App.LOCAL_DB.DeleteTimingMap(SelectedMap as LocalTimingMap);
                RefreshMapsViewModel();
                var firstMap = SelectableMapsViewModel.SelectableMaps.FirstOrDefault();
                OpenMap(firstMap.MapId);
            }
        }

        /// <summary>
        /// Layout used when no map is open: a prompt and a create button stacked vertically.
        /// </summary>
        protected override Avalonia.Controls.Control GetNoMapLayout()
        {
            var panel = new StackPanel()
            {
                Orientation = Avalonia.Layout.Orientation.Vertical,
                Spacing = 20
            };

            panel.Children.Add(new TextBlock()
            {
                Text = l18n.Resources.PleaseSelectAMapOrCreate,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            });
            var buttonCreate = new Button()
            {
                Content = l18n.Resources.CreateMap,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            };
            buttonCreate.Click += ButtonCreate_Click;
            panel.Children.Add(buttonCreate);
            return panel;
        }

        private void ButtonCreate_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Creation is requested by selecting the add-new entry rather than opening the dialog
            // here; the selection handler deals with that entry.
            SelectableMapsViewModel.SelectedMapItem = SelectableMapsViewModel.SelectableMaps
                .FirstOrDefault(m => m is SelectableAddNewMapItem);
        }

        protected override void SaveMap()
        {
            // Values pass through FixDangerousValues with the app's timing edit maximum before
            // anything is written; the changed flag is cleared only after the database update.
            FixDangerousValues(App.TIMINGMAP_TIMING_EDIT_MAX);
            App.LOCAL_DB.UpdateTimingMap(SelectedMap.Id, SelectedMap.RPM, SelectedMap.TimingAngle, SelectedMap.RpmLimit);
            SetChanged(false);
            AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenSaved);
        }

        /// <summary>
        /// List entry for a stored map, shown in the list by its name through ToString.
        /// </summary>
        private class SelectableLocalMapItem : SelectableMapItem
        {
            private string Name { get; }


            public SelectableLocalMapItem(long mapId, string name) : base(mapId) {
                this.Name = name;
            }
            public override string ToString() {
                return Name;
            }
        }


        private class SelectableAddNewMapItem : SelectableMapItem
        {
            /// <summary>
            /// An id of -1 marks the add-new entry; its label is the localized text followed by an
            /// ellipsis.
            /// </summary>
            public SelectableAddNewMapItem() : base(-1) { }
            public override string ToString()
            {
                return l18n.Resources.AddNewMap + "...";
            }
        }

        protected override MapsViewModel SelectableMapsViewModel => _selectableMapsViewModel;
    }
}
