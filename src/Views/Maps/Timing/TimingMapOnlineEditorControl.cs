/*
 * Edits the timing maps stored on a connected device, one map at a time. The constructor and
 * OnInitialized fill a list of map slots from the device's timing-map count and put three chart
 * sections on the plot. Choosing a slot first checks for unsaved edits and then starts a download
 * command. When the download completes, the result is posted to the UI thread: SelectedMap is read
 * from the device state's stored maps, and RefreshMapEditor clamps its angles to the static-timing
 * limits, rebuilds the point view models and places the rev-limiter and static-timing lines. Save,
 * save-and-activate and clear run device commands whose completion handlers also post back to the
 * UI thread.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Material.Icons.Avalonia;
using TalmeLia.Models;
using static TalmeLia.Models.EngineIgnition;
using TalmeLia.Models.Maps;
using TalmeLia.Views.Dialogs.Maps;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Communication.Protocol.Processor;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace TalmeLia.Views.Maps.Timing
{
    /// <summary>
    /// Online variant of the timing map editor: every map it shows or changes comes from, or is
    /// sent to, AppState.ConnectedDevice.
    /// </summary>
    internal class TimingMapOnlineEditorControl : TimingMapEditorControl
    {
        /// <summary>
        /// Set once a clear is confirmed and reset when the delete command completes, so a second
        /// clear request is ignored while one is still running.
        /// </summary>
        private bool deleteInProgress = false;

        /// <summary>
        /// These menu items are assigned only in GetMenuOptionsItems, and the submenu handler and
        /// RefreshMapEditor rely on that having run first.
        /// </summary>
        private MenuItem MenuItemRevLimiter;
        private MenuItem MenuItemLoad;
        private MenuItem MenuItemPaste;
        /// <summary>
        /// Vertical marker at the map's RPM limit (Xi equals Xj). It stays hidden until a valid
        /// limit exists, and its Xi is also the target that PlotMap_PointerPressed hit-tests
        /// against.
        /// </summary>
        private readonly RectangularSection RevLimiterSection = new RectangularSection
        {
            LabelPaint = new SolidColorPaint(SKColor.Parse("#fc6565")),
            IsVisible = false,
            Stroke = new SolidColorPaint
            {
                Color = SKColor.Parse("#fc6565"),
                StrokeThickness = 2
            }
        };

        /// <summary>
        /// Horizontal line at the static timing angle. Its text is carried by
        /// BaseTimingLabelSection, which gets the same Y values in RefreshMapEditor.
        /// </summary>
        private readonly RectangularSection BaseTimingSection = new RectangularSection
        {
            IsVisible = false,
            Stroke = new SolidColorPaint
            {
                Color = SKColor.Parse("#ecbe49"),
                StrokeThickness = 2
            }
        };

        private readonly RectangularSection BaseTimingLabelSection = new RectangularSection
        {
            LabelPaint = new SolidColorPaint(SKColor.Parse("#ecbe49")),
            IsVisible = false
        };

        /// <summary>
        /// Holds one selectable entry per device map slot. A property change on it is what triggers
        /// downloading the chosen map.
        /// </summary>
        private MapsViewModel _selectableMapsViewModel;

        public TimingMapOnlineEditorControl()
        {
            _selectableMapsViewModel = new MapsViewModel();
            // Every property change reaches this handler, so the handler checks SkipNextChange
            // itself before acting.
            _selectableMapsViewModel.PropertyChanged += SelectableMapsViewModel_SelectionChanged;
            LayoutMenu.DataContext = _selectableMapsViewModel;

            // Paste availability is checked again each time the submenu opens, so it follows
            // whatever CopiedMap holds at that moment.
            LayoutMenu.RootMenuItem.SubmenuOpened += (a, b) =>
            {
                MenuItemPaste.IsEnabled = (CopiedMap != null);
            };
        }

        protected override void OnInitialized()
        {
            // The array holds only these three sections, and RefreshMapEditor later changes their
            // positions and visibility directly.
            PlotMap.Sections = new RectangularSection[]
            {
                RevLimiterSection,
                BaseTimingSection,
                BaseTimingLabelSection
            };

            PlotMap.PointerPressed += PlotMap_PointerPressed;

            // The device and map slot list are read only at runtime, not in the designer.
            if (!Avalonia.Controls.Design.IsDesignMode)
            {
                RefreshMapsViewModel();
            }
        }

        private void PlotMap_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // Without a valid limit the marker is hidden, so clicks on the plot do nothing.
            if (!HasValidRpmLimitValue())
                return;

            var point = e.GetPosition(PlotMap);
            // Converts the pointer's pixel position into chart data units so it can be compared
            // with the limiter's RPM value.
            var valuesInPlot = PlotMap.ScalePixelsToData(new LvcPointD(point.X, point.Y), 0, 0);

            // Hit tolerance is 1.5% of the configurable RPM span. For example, a 10000 rpm span
            // gives 150 rpm, so a click at 5120 with the limiter at 5000 opens the limiter dialog.
            double tolerance = (App.RPM_LIMIT_MAX - App.RPM_LIMIT_MIN) * 0.015;
            var distance = Math.Abs(valuesInPlot.X - RevLimiterSection.Xi.GetValueOrDefault());
            if (distance <= tolerance)
            {
                // The click handler does not read its event args, so null is passed.
                MenuItemRevLimiter_Click(this, null);
            }
        }

        public void RefreshMapsViewModel()
        {
            var device = AppState.ConnectedDevice;
            if (device == null)
                return;

            // Slots are numbered from 1 up to and including the device count. A count of 0 leaves
            // the list empty.
            _selectableMapsViewModel.SelectableMaps.Clear();

            var totalMaps = device.GetMapsCount(MapType.MAP_TIMING);
            for (uint i = 1; i <= totalMaps; ++i)
            {
                var itemVM = new SelectableMapItem(i);
                _selectableMapsViewModel.SelectableMaps.Add(itemVM);
            }
        }

        protected override bool RefreshMapEditor()
        {
            var device = AppState.ConnectedDevice;
            bool hasChanges = false;

            // Detaches the chart and unsubscribes from the old point view models before they are
            // discarded, so they stop calling FieldChanged.
            TimingMapViewModel.SetMap(null);
            foreach (var timingPointVM in FieldsViewModels) { timingPointVM.PropertyChanged -= FieldChanged; }
            FieldsViewModels.Clear();

            // With no map selected, the grid and menu are disabled and a placeholder layout takes
            // their place.
            if (SelectedMap == null)
            {
                GridControls.IsVisible = false;
                LayoutNotSelected.Child = GetNoMapLayout();
                LayoutNotSelected.Child.VerticalAlignment = VerticalAlignment.Center;
                LayoutNotSelected.IsVisible = true;
                LayoutMenu.MenuControl.IsEnabled = false;
            }
            else
            {
                var currentConfiguration = device.State.CurrentConfiguration;
                var staticAngle = device.State.StaticTimingAngle;

                bool isPulse1Selected = false;
                if (currentConfiguration is ElreToConfiguration elreToConfig)
                {
                    // Pulse-1 mode applies only to an elreTo configuration in four-stroke mode with
                    // exactly one pulse. Every other configuration, including one that is not
                    // elreTo, uses the normal limits.
                    isPulse1Selected = ((elreToConfig.WorkingMode == WorkingMode.FOUR_STROKES) && (elreToConfig.Pulses == 1));
                }

                // Parchear el mapa en caso de no respetar el actual avance estático o superar los rangos máximos de avance
                foreach (var timingPointVM in FieldsViewModels) { timingPointVM.PropertyChanged -= FieldChanged; }
                FieldsViewModels.Clear();

                // This is the end of each point's allowed range opposite the static angle. In
                // pulse-1 mode the range is static to TIMINGMAP_TIMING_EDIT_MAX; otherwise it is
                // TIMINGMAP_TIMING_EDIT_MIN to static.
                decimal timingRangeOtherEnd = isPulse1Selected ? App.TIMINGMAP_TIMING_EDIT_MAX : App.TIMINGMAP_TIMING_EDIT_MIN;
                for (int j = 0; j < SelectedMap.PointsCount; ++j)
                {
                    // A zero angle is replaced with the static angle but does not set hasChanges,
                    // so only clamped values count as corrections.
                    if (SelectedMap.TimingAngle[j] == 0)
                    {
                        SelectedMap.TimingAngle[j] = staticAngle;
                    }
                    else
                    {
                        // In normal mode, with a static angle of 10, a point at 14 is lowered to
                        // 10 and a point below TIMINGMAP_TIMING_EDIT_MIN is raised to that
                        // minimum.
                        if (!isPulse1Selected)
                        {
                            // Valores normales para avance estático
                            if (SelectedMap.TimingAngle[j] > staticAngle)
                            {
                                SelectedMap.TimingAngle[j] = staticAngle;
                                hasChanges = true;
                            }
                            else if (SelectedMap.TimingAngle[j] < App.TIMINGMAP_TIMING_EDIT_MIN)
                            {
                                SelectedMap.TimingAngle[j] = App.TIMINGMAP_TIMING_EDIT_MIN;
                                hasChanges = true;
                            }
                        }
                        else
                        {
                            // Valores para avance en pulso 1, cascada o tnp 4T 1P
                            if (SelectedMap.TimingAngle[j] < staticAngle)
                            {
                                SelectedMap.TimingAngle[j] = staticAngle;
                                hasChanges = true;
                            }
                            else if (SelectedMap.TimingAngle[j] > App.TIMINGMAP_TIMING_EDIT_MAX)
                            {
                                SelectedMap.TimingAngle[j] = App.TIMINGMAP_TIMING_EDIT_MAX;
                                hasChanges = true;
                            }
                        }
                    }

                    // Point view models are numbered from 1, one per map point, in map order.
                    var timingPointVM = new TimingPointViewModel(j + 1);
                    timingPointVM.SetTimingRange(staticAngle, timingRangeOtherEnd);
                    // The value is set before subscribing, so any notification raised while
                    // loading the value never reaches FieldChanged.
                    timingPointVM.SetValue(SelectedMap.RPM[j], SelectedMap.TimingAngle[j]);
                    timingPointVM.PropertyChanged += FieldChanged;
                    FieldsViewModels.Add(timingPointVM);
                }

                // The chart's vertical margin matches the mode. Pulse-1 runs from static to the
                // edit maximum.
                if (isPulse1Selected)
                {
                    TimingMapViewModel.SetTimingMargin(staticAngle, App.TIMINGMAP_TIMING_EDIT_MAX);
                }
                else
                {
                    // In normal mode the upper bound is the larger of the static angle and the
                    // map's MaxTiming, and the lower bound is the edit minimum.
                    decimal max = Math.Max(staticAngle, SelectedMap.MaxTiming);
                    TimingMapViewModel.SetTimingMargin(App.TIMINGMAP_TIMING_EDIT_MIN, max);
                }

                // The limiter menu entry shows the current limit only when HasValidRpmLimitValue
                // accepts it.
                MenuItemRevLimiter.Header = HasValidRpmLimitValue() ? 
                    string.Format(l18n.Resources.RevLimiterValue, SelectedMap.RpmLimit) : 
                    l18n.Resources.RevLimiterNotDefined;
                TimingMapViewModel.SetMap(SelectedMap);
                FixRpmRanges();

                if (HasValidRpmLimitValue())
                {
                    RevLimiterSection.Xi = SelectedMap.RpmLimit;
                    RevLimiterSection.Xj = SelectedMap.RpmLimit;
                    RevLimiterSection.Label = string.Format(l18n.Resources.LimiterAtValue, SelectedMap.RpmLimit);
                    RevLimiterSection.IsVisible = true;
                }
                else
                {
                    RevLimiterSection.IsVisible = false;
                }

                BaseTimingSection.Yi = (double)staticAngle;
                BaseTimingSection.Yj = (double)staticAngle;
                BaseTimingSection.IsVisible = true;
                BaseTimingLabelSection.Yi = (double)staticAngle;
                BaseTimingLabelSection.Yj = (double)staticAngle;
                BaseTimingLabelSection.Label = string.Format(l18n.Resources.StaticTimingEqualValue, staticAngle.ToString("F1", App.FLOAT_FORMAT_1));
                BaseTimingLabelSection.IsVisible = true;

                GridControls.IsVisible = true;
                LayoutNotSelected.IsVisible = false;
                // Activation is offered only when the selected map is not already the device's
                // active timing map.
                MenuItemLoad.IsEnabled = device.State.CurrentMapIds[MapType.MAP_TIMING] != SelectedMap.Id;
                LayoutMenu.MenuControl.IsEnabled = true;
            }

            // The dirty flag is always cleared here. Any clamping corrections are reported only
            // through the return value, so callers decide whether to mark the map as changed.
            SetChanged(false);

            LatestSelectedTimingId = 0;

            return hasChanges;
        }

        /// <summary>
        /// The flow is: skip programmatic changes, ask about unsaved edits, then download the newly
        /// selected map from the device.
        /// </summary>
        private async void SelectableMapsViewModel_SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectableMapsViewModel.SkipNextChange)
                return;

            // A true result means the user keeps the current edits, so the list selection is
            // reverted and nothing is downloaded.
            bool keepChanges = await HandleChanged();
            if (keepChanges)
            {
                SelectableMapsViewModel.CancelSelection();
                return;
            }

            if (SelectableMapsViewModel.SelectedMapItem != null)
            {
                var mapId = SelectableMapsViewModel.SelectedMapItem.MapId;

                // The loading dialog stays open until MapDownloaded hides it.
                AppState.MainView?.ShowLoadingDialog();

                var command = new ShowTimingMapCommandProcessor((uint)mapId);
                command.CommandProgressed += CommandProgressed;
                command.CommandCompleted += MapDownloaded;
                command.Start();
            }
        }

        private async void MenuItemRevLimiter_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the map's current limit and returns the new value in Data.
            var dialog = new SetRevLimiterDialog(AppState.MainView, SelectedMap.RpmLimit);
            var dialogResult = await AppState.MainView.OpenDialog(dialog);
            if (dialogResult.Type == DialogResult.ResultType.Ok)
            {
                SelectedMap.RpmLimit = (uint)dialogResult.Data;

                // RefreshMapEditor clears the changed flag, so SetChanged(true) must come after it
                // to keep the new limit marked as unsaved.
                RefreshMapEditor();
                SetChanged(true);
            }
        }

        protected void MapDownloaded(object sender, CommandProcessor<ShowMapCommandProcessor.ShowMapCommandResultData>.CommandCompletedEventArgs e)
        {
            // When the host reports the result as handled (for example an error), nothing else
            // happens here.
            if (HostView.HandleCommandProcessorResult(e))
                return;

            // A map error still loads the stored map from device state and shows it, along with an
            // "empty map" message. Both branches do their UI work through the dispatcher.
            if (e.Error is TalmeLia.Communication.Protocol.Exceptions.MapErrorException)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    AppState.MainView?.HideLoadingDialog();
                    SelectedMap = AppState.ConnectedDevice.State.StoredTimingMaps[e.Result.Map.Id];
                    RefreshMapEditor();

                    AppState.MainView.ShowSnackMessage(l18n.Resources.ThisMapIsEmpty);
                });
            }
            else
            {
                Dispatcher.UIThread.Post(() =>
                {
                    AppState.MainView?.HideLoadingDialog();
                    SelectedMap = AppState.ConnectedDevice.State.StoredTimingMaps[e.Result.Map.Id];
                    RefreshMapEditor();
                });
            }
        }

        /// <summary>
        /// Builds the options menu in display order: limiter, separator, save, save-and-activate,
        /// restore, copy, paste, clear. The limiter, save, activate and paste items are kept in
        /// fields for later state changes.
        /// </summary>
        protected override List<TemplatedControl> GetMenuOptionsItems()
        {
            var items = new List<TemplatedControl>();

            MenuItemRevLimiter = new MenuItem
            {
                Header = l18n.Resources.RevLimiterNotDefined
            };
            MenuItemRevLimiter.Click += MenuItemRevLimiter_Click;
            items.Add(MenuItemRevLimiter);

            items.Add(new Separator());

            MenuItemSave = new MenuItem
            {
                Header = l18n.Resources.SaveMap,
                Icon = new MaterialIcon { Kind = Material.Icons.MaterialIconKind.ContentSave }
            };
            MenuItemSave.Click += MenuItemSave_Click;
            items.Add(MenuItemSave);

            MenuItemLoad = new MenuItem
            {
                Header = l18n.Resources.SaveAndActivateMap,
                Icon = new MaterialIcon { Kind = Material.Icons.MaterialIconKind.ContentSaveSettingsOutline }
            };
            MenuItemLoad.Click += MenuItemSaveAndLoad_Click;
            items.Add(MenuItemLoad);

            var menuItemRestore = new MenuItem
            {
                Header = l18n.Resources.RestoreMap,
                Icon = new MaterialIcon { Kind = Material.Icons.MaterialIconKind.RestoreAlert }
            };
            menuItemRestore.Click += MenuItemRestore_Click;
            items.Add(menuItemRestore);

            var menuItemCopy = new MenuItem
            {
                Header = l18n.Resources.Copy,
                Icon = new MaterialIcon { Kind = Material.Icons.MaterialIconKind.ContentCopy }
            };
            menuItemCopy.Click += (a, b) => CopyMap();
                items.Add(menuItemCopy);

            MenuItemPaste = new MenuItem
            {
                Header = l18n.Resources.Paste,
                Icon = new MaterialIcon { Kind = Material.Icons.MaterialIconKind.ContentPaste }
            };
            MenuItemPaste.Click += (a, b) => PasteMap();
            items.Add(MenuItemPaste);

            var menuItemClear = new MenuItem
            {
                Header = l18n.Resources.ClearMap,
                Icon = new MaterialIcon { Kind = Material.Icons.MaterialIconKind.Delete }
            };
            menuItemClear.Click += MenuItemClear_Click;
            items.Add(menuItemClear);

            return items;
        }

        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            SaveMap();
        }

        private async void MenuItemSaveAndLoad_Click(object sender, RoutedEventArgs e)
        {
            // With map switching enabled, the active map cannot be changed, so the dialog only
            // offers a way to navigate to the map switch view.
            if (AppState.ConnectedDevice.State.MapSwitch.Enabled)
            {
                MessageDialog dialog = new MessageDialog(AppState.MainView, l18n.Resources.CannotChangeTheActiveMapWhileMapSwitchIsEnabled,
                        MessageDialog.DialogIcon.Exclamation, new MessageDialog.DialogButtonType[] { MessageDialog.DialogButtonType.Ok }, new Dictionary<MessageDialog.DialogButtonType, string>
                        {
                            { MessageDialog.DialogButtonType.Ok, l18n.Resources.GoToMapSwitch }
                        });

                var dialogResult = await AppState.MainView.OpenDialog(dialog);
                if (dialogResult.Type == DialogResult.ResultType.Ok)
                {
                    HostView.Navigate(new TalmeLia.Views.Timing.MapSwitchLaunchCtrlView(), false);
                }
                return;
            }
            else
            {
                SaveMap(true);
            }
        }

        private void MenuItemRestore_Click(object sender, RoutedEventArgs e)
        {
            RestoreMap();
        }

        private void MenuItemImport_Click(object sender, RoutedEventArgs e)
        {

        }

        private async void MenuItemClear_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clear requests while a delete is running or when no map is selected.
            if (deleteInProgress)
                return;

            if (SelectedMap == null)
                return;

            MessageDialog dialog = new MessageDialog(AppState.MainView, l18n.Resources.ThisWillClearAllTheValuesContinue, MessageDialog.DialogIcon.Question,
                    new MessageDialog.DialogButtonType[] { MessageDialog.DialogButtonType.No, MessageDialog.DialogButtonType.Yes });

            var dialogResult = await AppState.MainView.OpenDialog(dialog);
            if (dialogResult.Type == DialogResult.ResultType.Yes)
            {
                // The id is captured before the command starts, so completion reopens this map
                // even if the selection changes in the meantime.
                var mapId = (uint)SelectedMap.Id;
                deleteInProgress = true;

                AppState.MainView?.ShowLoadingDialog();

                var command = new DeleteTimingMapCommandProcessor(mapId);
                // The lambda passes the captured id to the three-argument MapDeleted overload.
                command.CommandCompleted += (s, args) => MapDeleted(s, args, mapId);
                command.Start();
            }
        }

        protected override void SaveMap()
        {
            SaveMap(false);
        }

        /// <summary>
        /// Values are corrected against the device's static angle before being sent. thenLoad
        /// chooses which completion handler runs after the save.
        /// </summary>
        private void SaveMap(bool thenLoad)
        {
            FixDangerousValues(AppState.ConnectedDevice.State.StaticTimingAngle);

            var command = new CreateTimingMapCommandProcessor((uint)SelectedMap.Id, SelectedMap.RPM,
                    SelectedMap.TimingAngle, SelectedMap.RpmLimit);
            command.CommandProgressed += CommandProgressed;
            command.CommandCompleted += thenLoad ? MapSaved_ThenLoad : MapSaved;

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

                AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenSaved, MainView.SnackBarType.Good);

                SynchronizeRevLimiter();
            });
        }

        /// <summary>
        /// Save-and-activate chains a load command after a successful save. The loading dialog
        /// remains open until MapLoaded hides it.
        /// </summary>
        private void MapSaved_ThenLoad(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
        {
            if (HostView.HandleCommandProcessorResult(e))
                return;

            Dispatcher.UIThread.Post(() =>
            {
                SetChanged(false);

                var command = new LoadTimingMapCommandProcessor((uint)SelectedMap.Id);
                command.CommandCompleted += MapLoaded;
                command.Start();
            });
        }

        private void MapLoaded(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
        {
            if (HostView.HandleCommandProcessorResult(e))
                return;

            Dispatcher.UIThread.Post(() =>
            {
                AppState.MainView.HideLoadingDialog();
                AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenActivated);

                // Activating a map changes which map is current, so the rev-limiter state is sent
                // again.
                SynchronizeRevLimiter();
            });
        }

        private void MapDeleted(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
        {
            // Falls back to the selected map's id, or 0 when none is selected. An id of 0 means
            // the cleared map is not reopened.
            MapDeleted(sender, e, (uint)(SelectedMap != null ? SelectedMap.Id : 0));
        }

        private void MapDeleted(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e, uint clearedMapId)
        {
            // The flag is reset before the result check, so a failed delete also allows clearing
            // again.
            deleteInProgress = false;
            if (HostView.HandleCommandProcessorResult(e))
                return;

            Dispatcher.UIThread.Post(() =>
            {
                AppState.MainView.HideLoadingDialog();
                AppState.MainView.ShowSnackMessage(l18n.Resources.TheMapHasBeenCleared);
                SetChanged(false);

                // Reopens the cleared map so the editor shows what the device now holds.
                if (clearedMapId > 0)
                {
                    OpenMap(clearedMapId);
                }
            });
        }

        private bool HasValidRpmLimitValue()
        {
            // A limit is valid only when it is strictly between 0 and TIMINGMAP_RPM_EDIT_MAX. A
            // value of 0 means no limit is defined.
            return SelectedMap != null && SelectedMap.RpmLimit > 0 && SelectedMap.RpmLimit < App.TIMINGMAP_RPM_EDIT_MAX;
        }

        private void SynchronizeRevLimiter()
        {
            var device = AppState.ConnectedDevice;
            // Rev-limiter state is sent only when the edited map is the device's active timing
            // map, and the flag sent is whether its limit is valid.
            if (SelectedMap.Id == device.State.CurrentMapIds[MapType.MAP_TIMING])
            {
                var setRevLimiter = new SetRevLimiterCommandProcessor(HasValidRpmLimitValue());
                setRevLimiter.Start();
            }
        }

        /// <summary>
        /// Placeholder shown in LayoutNotSelected when no map is selected.
        /// </summary>
        protected override Control GetNoMapLayout()
        {
            var layout = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 20
            };
            layout.Children.Add(new TextBlock
            {
                Text = l18n.Resources.PleaseSelectAMap,
                HorizontalAlignment = HorizontalAlignment.Center
            });

            return layout;
        }

        /// <summary>
        /// Gives the base editor the same view model instance that the constructor bound to
        /// LayoutMenu.
        /// </summary>
        protected override MapsViewModel SelectableMapsViewModel
        {
            get { return _selectableMapsViewModel; }
        }
    }
}
