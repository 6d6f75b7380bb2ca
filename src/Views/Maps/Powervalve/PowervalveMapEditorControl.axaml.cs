using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Threading;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Models.Maps;
using TalmeLia.ViewModels;
using TalmeLia.Views.Maps.Timing;

namespace TalmeLia.Views.Maps.Powervalve
{
    /// <summary>
    /// Base of the power-valve map editors (on the unit and local): the map list with the options
    /// menu, the chart and one RPM/aperture field pair per point. Subclasses load and save the maps.
    /// </summary>
    public abstract partial class PowervalveMapEditorControl : UserControl
    {
        /// <summary>
        /// Shared by all power-valve editors, so a map copied in one editor can be pasted in another.
        /// </summary>
        protected static PowervalveMap CopiedMap { get; private set; }

        protected BaseView HostView { get; private set; }
        protected PowervalveMap SelectedMap { get; set; }
        /// <summary>
        /// The point fields; the value of each is the aperture in percent.
        /// </summary>
        protected ObservableCollection<TimingPointViewModel> FieldsViewModels { get; } = new ObservableCollection<TimingPointViewModel>();
        protected EditablePowervalveMapPlotViewModel PowervalveMapViewModel { get; } = new EditablePowervalveMapPlotViewModel();
        /// <summary>
        /// Set by the subclass in GetMenuOptionsItems; enabled only while there are unsaved edits.
        /// </summary>
        protected MenuItem MenuItemSave { get; set; }
        protected bool IsChanged { get; private set; }

        protected PowervalveMapEditorControl()
        {
            InitializeComponent();

            PlotMap.DataContext = PowervalveMapViewModel;
            ListFields.ItemsSource = FieldsViewModels;
            LayoutMenu.MenuItemsSource = GetMenuOptionsItems();
            LayoutNotSelected.Child = GetNoMapLayout();
            LayoutNotSelected.IsVisible = true;
        }

        protected abstract List<MenuItem> GetMenuOptionsItems();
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
        protected virtual bool RefreshMapEditor()
        {
            PowervalveMapViewModel.SetMap(null);
            foreach (var pointVM in FieldsViewModels) { pointVM.PropertyChanged -= FieldChanged; }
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
                    var pointVM = new TimingPointViewModel(j + 1);
                    pointVM.SetTimingRange(App.POWERVALVEMAP_APERTURE_EDIT_MIN, 100);
                    pointVM.SetValue(SelectedMap.RPM[j], SelectedMap.AperturePercent[j]);
                    pointVM.PropertyChanged += FieldChanged;
                    FieldsViewModels.Add(pointVM);
                }

                PowervalveMapViewModel.SetMap(SelectedMap);
                PowervalveMapViewModel.SetApertureMargin(100);
                FixRpmRanges();

                GridControls.IsVisible = true;
                LayoutNotSelected.IsVisible = false;
                LayoutMenu.MenuControl.IsEnabled = true;
            }

            SetChanged(false);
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
            SelectedMap.AperturePercent[index] = (int)point.Timing;
            PowervalveMapViewModel.SetPoint(point.Id, (uint)point.Rpm, (int)point.Timing);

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
        private void FixRpmRanges()
        {
            for (int i = 0; i < FieldsViewModels.Count; i++)
            {
                var point = FieldsViewModels[i];
                decimal min = i == 0 ? App.POWERVALVEMAP_RPM_EDIT_MIN : FieldsViewModels[i - 1].Rpm + App.POWERVALVEMAP_RPM_EDIT_STEP;
                decimal max = i == FieldsViewModels.Count - 1 ? App.POWERVALVEMAP_RPM_EDIT_MAX : FieldsViewModels[i + 1].Rpm - App.POWERVALVEMAP_RPM_EDIT_STEP;
                if (min > max)
                {
                    min = App.POWERVALVEMAP_RPM_EDIT_MIN;
                    max = App.POWERVALVEMAP_RPM_EDIT_MAX;
                }
                point.RpmMin = Math.Min(min, point.Rpm);
                point.RpmMax = Math.Max(max, point.Rpm);
            }
        }

        protected void CopyMap()
        {
            if (SelectedMap == null)
                return;

            CopiedMap = new PowervalveMap(SelectedMap.PointsCount)
            {
                RPM = (uint[])SelectedMap.RPM.Clone(),
                AperturePercent = (int[])SelectedMap.AperturePercent.Clone()
            };
        }

        /// <summary>
        /// Puts the copied values into the selected map, as many points as both maps have; the
        /// map keeps its id and point count.
        /// </summary>
        protected void PasteMap()
        {
            if (CopiedMap == null || SelectedMap == null)
                return;

            var count = (int)Math.Min(CopiedMap.PointsCount, SelectedMap.PointsCount);
            Array.Copy(CopiedMap.RPM, SelectedMap.RPM, count);
            Array.Copy(CopiedMap.AperturePercent, SelectedMap.AperturePercent, count);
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
    }
}
