using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Models.Maps;
using TalmeLia.ViewModels;

namespace TalmeLia.Views.Maps.Timing
{
    /// <summary>
    /// Base of the timing map editors (on the unit and local): the map list with the options menu,
    /// the chart and one RPM/angle field pair per point. Subclasses load and save the maps.
    /// </summary>
    public abstract partial class TimingMapEditorControl : UserControl
    {
        /// <summary>
        /// Shared by all timing editors, so a map copied in one editor can be pasted in another.
        /// </summary>
        protected static TimingMap CopiedMap { get; private set; }

        protected BaseView HostView { get; private set; }
        protected TimingMap SelectedMap { get; set; }
        protected ObservableCollection<TimingPointViewModel> FieldsViewModels { get; } = new ObservableCollection<TimingPointViewModel>();
        protected EditableTimingMapPlotViewModel TimingMapViewModel { get; } = new EditableTimingMapPlotViewModel();
        /// <summary>
        /// 1-based id of the point last clicked on the chart or edited; 0 when none.
        /// </summary>
        protected int LatestSelectedTimingId { get; set; }
        /// <summary>
        /// Set by the subclass in GetMenuOptionsItems; enabled only while there are unsaved edits.
        /// </summary>
        protected MenuItem MenuItemSave { get; set; }
        protected bool IsChanged { get; private set; }

        protected TimingMapEditorControl()
        {
            InitializeComponent();

            PlotMap.DataContext = TimingMapViewModel;
            ListFields.ItemsSource = FieldsViewModels;
            LayoutMenu.MenuItemsSource = GetMenuOptionsItems();
            LayoutNotSelected.Child = GetNoMapLayout();
            LayoutNotSelected.IsVisible = true;

            TimingMapViewModel.PointClicked += (s, e) =>
            {
                LatestSelectedTimingId = e.Index + 1;
                ListFields.ContainerFromIndex(e.Index)?.BringIntoView();
            };
        }

        protected abstract List<TemplatedControl> GetMenuOptionsItems();
        protected abstract Control GetNoMapLayout();
        protected abstract MapsViewModel SelectableMapsViewModel { get; }
        protected abstract void SaveMap();

        public void SetHostView(BaseView view)
        {
            HostView = view;
        }

        public void ResetChanged()
        {
            SetChanged(false);
        }

        /// <summary>
        /// Selects the map in the list; the subclass's selection handler then loads it. An id that
        /// is not in the list leaves no map selected.
        /// </summary>
        public void OpenMap(long mapId)
        {
            SelectableMapsViewModel.SelectedMapItem = SelectableMapsViewModel.SelectableMaps.FirstOrDefault(m => m.MapId == mapId);
        }

        /// <summary>
        /// Asks about unsaved edits, as BaseView.OnExiting does.
        /// </summary>
        /// <returns>true if the user keeps the edits and stays; false if there are none or the user
        /// drops them</returns>
        public async Task<bool> HandleChanged()
        {
            if (!IsChanged || AppState.MainView is null)
                return false;

            var dlgResult = await AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, l18n.Resources.ThereAreUsavedChangesAskContinue,
                MessageDialog.DialogIcon.QUESTION, MessageDialog.DialogButtonType.YES, MessageDialog.DialogButtonType.NO), new DialogParams
                {
                    CloseOnClickAwayParameter = new DialogResult(DialogResult.ResultType.NO, null)
                });

            if (dlgResult.Type == DialogResult.ResultType.NO)
                return true;

            SetChanged(false);
            return false;
        }

        protected void SetChanged(bool changed)
        {
            IsChanged = changed;
            LayoutMenu.ShowUnsaved = changed;
            if (MenuItemSave != null)
                MenuItemSave.IsEnabled = changed;
        }

        /// <summary>
        /// Rebuilds the chart and the point fields from SelectedMap, or shows the no-map layout.
        /// </summary>
        /// <returns>true if the shown map differs from the stored one (never here)</returns>
        protected virtual bool RefreshMapEditor()
        {
            TimingMapViewModel.SetMap(null);
            foreach (var timingPointVM in FieldsViewModels) { timingPointVM.PropertyChanged -= FieldChanged; }
            FieldsViewModels.Clear();

            if (SelectedMap == null)
            {
                GridControls.IsVisible = false;
                LayoutNotSelected.Child = GetNoMapLayout();
                LayoutNotSelected.IsVisible = true;
                LayoutMenu.MenuControl.IsEnabled = false;
            }
            else
            {
                for (int j = 0; j < SelectedMap.PointsCount; ++j)
                {
                    var timingPointVM = new TimingPointViewModel(j + 1);
                    timingPointVM.SetTimingRange(App.TIMINGMAP_TIMING_EDIT_MIN, App.TIMINGMAP_TIMING_EDIT_MAX);
                    timingPointVM.SetValue(SelectedMap.RPM[j], SelectedMap.TimingAngle[j]);
                    timingPointVM.PropertyChanged += FieldChanged;
                    FieldsViewModels.Add(timingPointVM);
                }

                TimingMapViewModel.SetMap(SelectedMap);
                TimingMapViewModel.SetTimingMargin(App.TIMINGMAP_TIMING_EDIT_MIN, SelectedMap.MaxTiming);
                FixRpmRanges();

                GridControls.IsVisible = true;
                LayoutNotSelected.IsVisible = false;
                LayoutMenu.MenuControl.IsEnabled = true;
            }

            SetChanged(false);
            LatestSelectedTimingId = 0;
            return false;
        }

        /// <summary>
        /// A point field changed: the value goes into the map and the chart, and the map is marked
        /// changed.
        /// </summary>
        protected void FieldChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not TimingPointViewModel point || SelectedMap == null)
                return;
            if (e.PropertyName != nameof(TimingPointViewModel.Rpm) && e.PropertyName != nameof(TimingPointViewModel.Timing))
                return;

            var index = point.Id - 1;
            SelectedMap.RPM[index] = (uint)point.Rpm;
            SelectedMap.TimingAngle[index] = point.Timing;
            TimingMapViewModel.SetPoint(point.Id, (uint)point.Rpm, point.Timing);
            LatestSelectedTimingId = point.Id;

            // A new RPM moves the limits of the neighbouring points.
            if (e.PropertyName == nameof(TimingPointViewModel.Rpm))
                FixRpmRanges();

            SetChanged(true);
        }

        /// <summary>
        /// Each point's RPM field may go from one step above the previous point to one step below
        /// the next, so the points stay in ascending order. Where the neighbours leave no room, the
        /// whole edit range applies; a range always holds the point's current value.
        /// </summary>
        protected void FixRpmRanges()
        {
            for (int i = 0; i < FieldsViewModels.Count; i++)
            {
                var point = FieldsViewModels[i];
                decimal min = i == 0 ? App.TIMINGMAP_RPM_EDIT_MIN : FieldsViewModels[i - 1].Rpm + App.TIMINGMAP_RPM_EDIT_STEP;
                decimal max = i == FieldsViewModels.Count - 1 ? App.TIMINGMAP_RPM_EDIT_MAX : FieldsViewModels[i + 1].Rpm - App.TIMINGMAP_RPM_EDIT_STEP;
                if (min > max)
                {
                    min = App.TIMINGMAP_RPM_EDIT_MIN;
                    max = App.TIMINGMAP_RPM_EDIT_MAX;
                }
                point.RpmMin = Math.Min(min, point.Rpm);
                point.RpmMax = Math.Max(max, point.Rpm);
            }
        }

        /// <summary>
        /// Lowers the angles above maxTiming (the static angle on the unit, the edit maximum for
        /// local maps) and raises those below the edit minimum. A point whose field range starts at
        /// or above maxTiming (pulse-1 mode, where the static angle is the floor) is kept in that
        /// range instead.
        /// </summary>
        protected void FixDangerousValues(decimal maxTiming)
        {
            if (SelectedMap == null)
                return;

            for (int j = 0; j < SelectedMap.PointsCount; ++j)
            {
                var point = j < FieldsViewModels.Count ? FieldsViewModels[j] : null;
                decimal min = App.TIMINGMAP_TIMING_EDIT_MIN;
                decimal max = maxTiming;
                if (point != null && point.TimingMin >= maxTiming)
                {
                    min = point.TimingMin;
                    max = point.TimingMax;
                }

                var angle = Math.Min(Math.Max(SelectedMap.TimingAngle[j], min), max);
                if (angle != SelectedMap.TimingAngle[j])
                {
                    SelectedMap.TimingAngle[j] = angle;
                    point?.SetValue(SelectedMap.RPM[j], angle);
                }
            }
        }

        protected void CopyMap()
        {
            if (SelectedMap != null)
                CopiedMap = CopyOf(SelectedMap);
        }

        /// <summary>
        /// Puts the copied values into the selected map, as many points as both maps have; the
        /// map keeps its id and point count.
        /// </summary>
        protected void PasteMap()
        {
            if (CopiedMap == null || SelectedMap == null)
                return;

            CopyValues(CopiedMap, SelectedMap);
            RefreshMapEditor();
            SetChanged(true);
        }

        /// <summary>
        /// Drops the edits by opening the map again from where it is stored (the unit or the local
        /// database).
        /// </summary>
        protected void RestoreMap()
        {
            if (SelectedMap == null)
                return;

            SetChanged(false);
            OpenMap(SelectedMap.Id);
        }

        /// <summary>
        /// Progress can arrive off the UI thread. A 0..1 fraction becomes a percent.
        /// </summary>
        protected void CommandProgressed(object sender, double e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                AppState.MainView?.SetLoadingDialogProgress(e * 100);
            });
        }

        private static TimingMap CopyOf(TimingMap map)
        {
            if (map == null)
                return null;

            return new TimingMap(map.PointsCount, 0)
            {
                RPM = (uint[])map.RPM.Clone(),
                TimingAngle = (decimal[])map.TimingAngle.Clone(),
                RpmLimit = map.RpmLimit
            };
        }

        private static void CopyValues(TimingMap from, TimingMap to)
        {
            var count = (int)Math.Min(from.PointsCount, to.PointsCount);
            Array.Copy(from.RPM, to.RPM, count);
            Array.Copy(from.TimingAngle, to.TimingAngle, count);
            to.RpmLimit = from.RpmLimit;
        }
    }
}
