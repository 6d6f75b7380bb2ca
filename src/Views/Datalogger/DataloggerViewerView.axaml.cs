/*
 * Shows one stored engine log session as up to four time-based curves, with a pannable and
 * zoomable main chart, a small overview chart with a thumb marking the visible range, and
 * per-curve statistics for the visible part. Picking a log in the log list loads its session,
 * prunes curves that have no data, and rebuilds every series, the y axes and the time viewport.
 * Wheel, drag, overview clicks and knock navigation all go through ClampAndApplyViewport, which
 * sets the shared x-axis limits, moves the thumb and recomputes the statistics. The chosen log and
 * curve set are saved in settings and restored when the view is initialized.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Material.Icons;
using Material.Icons.Avalonia;
using SkiaSharp;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Data.Entities;
using static TalmeLia.Models.SparkDevice;
using TalmeLia.Properties;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TalmeLia.Views.Datalogger
{
    public partial class DataloggerViewerView : BaseView
    {
        /// <summary>
        /// Upper bound on selected curves; each selected curve scales against its own y axis
        /// through ScalesYAt = index, so this must not exceed the four axes built in the
        /// constructor.
        /// </summary>
        private const int MaxVisibleCurves = 4;
        private const int RpmAxisStep = 2000;
        private const int GenericAxisStep = 5;
        private const int TimingAxisMarginDegrees = 5;
        private const int DefaultAxisStep = 1;
        /// <summary>
        /// Narrowest and widest time window in seconds that zoom and viewport clamping allow; both
        /// are reduced to the data length when the log is shorter.
        /// </summary>
        private const double MinTimeWindowSeconds = 5.0;
        private const double MaxTimeWindowSeconds = 60.0;
        /// <summary>
        /// Wheel-up multiplies the window by this and wheel-down divides by it, so a 40 s window
        /// becomes 34 s on zoom in and about 47 s on zoom out.
        /// </summary>
        private const double ZoomFactor = 0.85;
        private const float AxisLabelTextSize = 10;
        private const float AxisNameTextSize = 11;

        /// <summary>
        /// While false, CurveCheckBox_Changed ignores events, so programmatic changes to Selected
        /// do not re-enter the selection logic, re-render charts or overwrite saved settings.
        /// </summary>
        private bool handleCurveEvents;
        private bool isChartPanning;
        /// <summary>
        /// Pointer position from the previous move event; each move pans by the difference from it.
        /// </summary>
        private Point lastPanPoint;
        /// <summary>
        /// Earliest and latest time in seconds over all selected series; both are zero after
        /// ResetTimeViewport, and the viewport math clamps against them.
        /// </summary>
        private double dataTimeMin;
        private double dataTimeMax;
        private EngineLogSession? CurrentLogSession;
        /// <summary>
        /// Index into the knock points of the knock currently shown in the navigation label; -1
        /// means none yet, so the first "next" step lands on knock 0.
        /// </summary>
        private int currentKnockIndex = -1;
        private readonly Axis[] xAxes;
        private readonly Axis[] yAxes;
        private readonly Axis[] overviewXAxes;
        private readonly Axis[] overviewYAxes;
        /// <summary>
        /// Translucent band on the overview chart whose Xi/Xj follow the main x-axis limits,
        /// showing which part of the log is in view.
        /// </summary>
        private readonly RectangularSection overviewThumb;
        private bool isOverviewPanning;
        /// <summary>
        /// Points of each curve currently drawn, keyed by field; visible statistics and knock
        /// navigation read from here instead of querying the database again.
        /// </summary>
        private Dictionary<DataloggerField, List<ObservablePoint>> currentSeriesData = new();

        private LogsViewModel? _selectableLogsViewModel;

        public ObservableCollection<CurveOptionItem> CurveOptions { get; }

        public DataloggerViewerView() : base()
        {
            // Created before the markup is loaded and before DataContext is set, so the collection
            // exists when the view is bound to itself.
            CurveOptions = new ObservableCollection<CurveOptionItem>();
            InitializeComponent(true);

            _selectableLogsViewModel = new();
            // Every change on the view model goes through this handler, which reloads the session
            // for the selected log.
            _selectableLogsViewModel.PropertyChanged += SelectableLogsViewModel_SelectionChanged;
            this.LayoutMenu.DataContext = _selectableLogsViewModel;
            
            this.DataContext = this;

            // One shared x axis in seconds; its MinLimit/MaxLimit are the viewport that zoom, pan
            // and overview all move.
            this.xAxes =
            [
                new Axis
                {
                    Name = "Time (s)",
                    Labeler = value => $"{value:0}",
                    MinStep = 5,
                    TextSize = AxisLabelTextSize,
                    NameTextSize = AxisNameTextSize,
                    Padding = new LiveChartsCore.Drawing.Padding(0)
                }
            ];

            // Four hidden left axes, one per possible curve slot; ConfigureAxesForSelection shows
            // and styles the first N for N selected curves.
            this.yAxes =
            [
                CreateLeftAxis("Value"),
                CreateLeftAxis("Value"),
                CreateLeftAxis("Value"),
                CreateLeftAxis("Value")
            ];

            this.DataloggerChart.XAxes = this.xAxes;
            this.DataloggerChart.YAxes = this.yAxes;

            // Registered on the containing panel with bubbling, so wheel events coming from the
            // chart area reach the zoom handler.
            this.ChartPanel.AddHandler(InputElement.PointerWheelChangedEvent, DataloggerChart_PointerWheelChanged, RoutingStrategies.Bubble);

            this.overviewThumb = new RectangularSection
            {
                Fill = new SolidColorPaint(new SKColor(255, 255, 255, 40))
            };

            this.overviewXAxes = [new Axis { IsVisible = false }];
            this.overviewYAxes = [new Axis { IsVisible = false }];

            this.OverviewChart.XAxes = overviewXAxes;
            this.OverviewChart.YAxes = overviewYAxes;
            this.OverviewChart.Sections = [overviewThumb];

            // handleCurveEvents is still false here, so building the options cannot trigger
            // selection handling; it is enabled only afterwards.
            InitializeCurveOptions();

            this.handleCurveEvents = true;
            UpdateSelectionUi();
            UpdateChartPreview();
        }

        protected override void OnInitialized()
        {
            // Database and settings access is skipped in the designer, where there is no connected
            // device or local database.
            if (!Avalonia.Controls.Design.IsDesignMode)
            {
                RefreshRecordsViewModel();
                // Runs after the log list is filled, because it looks up the saved log id among
                // the listed logs.
                RestoreLastSession();
            }
        }

        private void RestoreLastSession()
        {
            long lastLogId = Settings.Default.LastDataloggerLogId;
            // Selecting the saved log raises PropertyChanged, which loads the session through
            // SelectableLogsViewModel_SelectionChanged before the saved curve set is applied
            // below.
            var savedLog = _selectableLogsViewModel!.SelectableLogs.FirstOrDefault(l => l.Id == lastLogId);
            if (savedLog != null)
            {
                _selectableLogsViewModel.SelectedLogItem = savedLog;
            }

            string? savedFieldsStr = Settings.Default.LastDataloggerSelectedFields;
            if (!string.IsNullOrEmpty(savedFieldsStr))
            {
                // Saved fields are enum member names joined by commas, as written by
                // SaveSelectedFields; renaming a DataloggerField member stops that curve from
                // being restored.
                var parts = savedFieldsStr.Split(',', StringSplitOptions.RemoveEmptyEntries);
                // Events are suppressed so setting each item does not run the checkbox handler
                // once per item; the UI and chart are refreshed once afterwards.
                handleCurveEvents = false;
                foreach (var item in CurveOptions)
                {
                    item.Selected = parts.Contains(item.Field.ToString());
                }
                handleCurveEvents = true;
                UpdateSelectionUi();
                UpdateChartPreview();
            }
        }

        public override string GetDisplayName()
        {
            return "Datalogger";
        }

        public void RefreshRecordsViewModel()
        {
            // Logs of the connected device, newest first, so index 0 is the most recent log where
            // callers select the first entry.
            var logEntries = App.LOCAL_DB!
                .GetAllLogSessions(AppState.ConnectedDevice!)
                .OrderByDescending(s => s.CreatedAt)
                .ToList();

            // The list is rebuilt from scratch; callers that need to know which entries are new
            // record the previous ids before calling this.
            _selectableLogsViewModel!.SelectableLogs.Clear();

            foreach (var log in logEntries)
            {
                var entry = new SelectableLogItem(log.Id, log.Name);
                _selectableLogsViewModel.SelectableLogs.Add(entry);
            }
        }

        private void SelectableLogsViewModel_SelectionChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_selectableLogsViewModel!.SelectedLogItem != null)
            {
                // The chosen id is also persisted immediately so RestoreLastSession can reopen it.
                CurrentLogSession = App.LOCAL_DB!.GetLogSession(_selectableLogsViewModel.SelectedLogItem.Id);

                Settings.Default.LastDataloggerLogId = _selectableLogsViewModel.SelectedLogItem.Id;
                Settings.Default.Save();
            }
            else
            {
                CurrentLogSession = null;
            }

            // Resetting the knock index makes knock navigation start again from the first knock of
            // the new log.
            currentKnockIndex = -1;
            UpdateDcMotorUnit();
            // Availability is computed before the default selection below, so curves without data
            // in this log are deselected first.
            UpdateAvailableCurves();
            if (CurrentLogSession != null)
            {
                // When pruning leaves nothing selected, RPM and timing are selected as defaults,
                // but only when they have data in this log.
                bool hasAnySelected = CurveOptions.Any(c => c.Selected);
                if (!hasAnySelected)
                {
                    handleCurveEvents = false;
                    foreach (var item in CurveOptions)
                    {
                        if (item.Field is DataloggerField.Rpm or DataloggerField.TimingAdvance)
                        {
                            item.Selected = item.Available;
                        }
                    }
                    handleCurveEvents = true;
                }
            }
            UpdateSelectionUi();
            UpdateChartPreview();
        }

        private void ChartPanel_PointerEntered(object? sender, PointerEventArgs e)
        {
            // The log menu is shown only while the pointer is over the chart panel.
            LayoutMenu.IsVisible = true;
        }

        private void CurveRow_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only rows whose curve is available toggle; unavailable curves (no data, or the
            // four-curve limit reached) ignore clicks.
            if (sender is Border border && border.DataContext is CurveOptionItem item && item.Available)
            {
                item.Selected = !item.Selected;
                CurveCheckBox_Changed(sender, e);
                e.Handled = true;
            }
        }

        private void ChartPanel_PointerExited(object? sender, PointerEventArgs e)
        {
            // The menu is not hidden while the options menu or the log dropdown is open.
            if (!MenuOptions.IsOpen && !ComboLogs.IsDropDownOpen)
            {
                LayoutMenu.IsVisible = false;
            }
        }

        private void InitializeCurveOptions()
        {
            CurveOptions.Clear();
            // Each option fixes its field, label, colour, initial selection and stat labels; the
            // stat label order matters because UpdateVisibleStats fills Stats[0], [1], [2] with
            // min, avg and max.
            CurveOptions.Add(new CurveOptionItem(DataloggerField.Rpm, "RPM", "#39D353", selected: true, statLabels: ["Min", "Avg", "Max"]));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.TimingAdvance, "Timing", "#3B82F6", selected: true, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "°"));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.BoardVin, "Board voltage", "#F59E0B", selected: false, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "V"));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.Tps, "TPS", "#60A5FA", selected: true, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "%"));
            // No stat labels, so this curve shows no statistics; its unit is switched between "%"
            // and "V" by UpdateDcMotorUnit.
            CurveOptions.Add(new CurveOptionItem(DataloggerField.DcMotorPosition, "DC Motor Position", "#A78BFA", selected: false, unitOfMeasure: "V"));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.Thermocouple, "EGT Thermocouple", "#FB7185", selected: false, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "°C"));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.EngineTemperature, "ECT NTC", "#F97316", selected: false, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "°C"));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.AirPressure, "Air Pressure", "#EAB308", selected: false, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "mBar"));
            CurveOptions.Add(new CurveOptionItem(DataloggerField.LambdaSensor, "Lambda Sensor", "#84CC16", selected: false, statLabels: ["Min", "Avg", "Max"], unitOfMeasure: "V"));
            // A single stat holding the total number of knock events, plus prev/next navigation
            // between them.
            CurveOptions.Add(new CurveOptionItem(DataloggerField.KnockCount, "Knocks / detonations", "#EF4444", selected: false, statLabels: ["Overall Total"], hasNavigation: true));
        }

        private void CurveCheckBox_Changed(object? sender, RoutedEventArgs e)
        {
            if (!handleCurveEvents)
            {
                return;
            }

            if (sender is not CheckBox checkbox || checkbox.DataContext is not CurveOptionItem changedItem)
            {
                return;
            }

            // The checkbox state is copied into the item with events suppressed, so the item and
            // the checkbox agree before the limit check.
            bool isChecked = checkbox.IsChecked == true;
            if (changedItem.Selected != isChecked)
            {
                handleCurveEvents = false;
                changedItem.Selected = isChecked;
                handleCurveEvents = true;
            }

            int selectedCount = CurveOptions.Count(c => c.Selected);
            // Checking a fifth curve is undone at once: the checkbox and the item both go back to
            // unchecked, so the selection never exceeds MaxVisibleCurves.
            if (selectedCount > MaxVisibleCurves)
            {
                handleCurveEvents = false;
                checkbox.IsChecked = false;
                changedItem.Selected = false;
                handleCurveEvents = true;
                selectedCount--;
            }

            UpdateSelectionUi();
            UpdateChartPreview();
            SaveSelectedFields();
        }

        private void SaveSelectedFields()
        {
            // Stores the selected fields as enum names joined by commas, e.g.
            // "Rpm,TimingAdvance,Tps".
            var selectedFields = CurveOptions
                .Where(c => c.Selected)
                .Select(c => c.Field.ToString());
            
            Settings.Default.LastDataloggerSelectedFields = string.Join(",", selectedFields);
            Settings.Default.Save();
        }

        private void UpdateSelectionUi()
        {
            int selected = CurveOptions.Count(c => c.Selected);
            // Reaching the limit disables every unselected curve, so with four selected only those
            // four stay clickable.
            bool limitReached = selected >= MaxVisibleCurves;

            var logData = App.LOCAL_DB!.GetLogSessionItems(CurrentLogSession!);

            foreach (var item in CurveOptions)
            {
                // A curve counts as having data when at least one log item gives a value other
                // than 0 for its field.
                bool hasData = logData != null && logData.Count > 0 &&
                               logData.Any(log => GetFieldValue(log, item.Field) != 0);
                item.Available = hasData && (item.Selected || !limitReached);
            }

            // Shows the count against the limit, e.g. "2/4 selected".
            TextSelectionHint.Text = $"{selected}/{MaxVisibleCurves} selected";
            LayoutNoCurves.IsVisible = selected == 0;
            MenuOptions.IsEnabled = CurrentLogSession != null;
            ButtonDownload.IsVisible = AppState.ConnectedDevice != null;
        }

        private void UpdateChartPreview()
        {
            // Take caps the list at the axis count even if more items are marked selected.
            var selected = CurveOptions.Where(c => c.Selected).Take(MaxVisibleCurves).ToList();
            var selectedData = new Dictionary<DataloggerField, List<ObservablePoint>>();

            var logData = App.LOCAL_DB!.GetLogSessionItems(CurrentLogSession!);

            // With nothing selected or an empty log, the charts are cleared, all axes hidden, the
            // viewport reset and every statistic set to "-".
            if (selected.Count == 0 || logData.Count == 0)
            {
                currentSeriesData = selectedData;
                ConfigureAxesForSelection(selected, selectedData);
                ResetTimeViewport();
                DataloggerChart.Series = [];
                OverviewChart.Series = [];
                OverviewPanel.IsVisible = false;
                LayoutNoCurves.IsVisible = true;
                UpdateSelectionUi();
                UpdateVisibleStats();
                return;
            }

            LayoutNoCurves.IsVisible = false;
            var series = new List<ISeries>(selected.Count);

            for (int i = 0; i < selected.Count; i++)
            {
                var item = selected[i];
                // Knocks are drawn as columns at the moments the counter rises, not as a line of
                // the raw cumulative counter.
                if (item.Field == DataloggerField.KnockCount)
                {
                    var knockPoints = BuildKnockEventSeries(out var knockNumbers);
                    selectedData[item.Field] = knockPoints;
                    series.Add(new ColumnSeries<ObservablePoint>
                    {
                        Name = item.DisplayName,
                        Values = knockPoints,
                        ScalesYAt = i,
                        MaxBarWidth = 8,
                        Fill = new SolidColorPaint(SKColor.Parse(item.ColorHex)),
                        Stroke = null,
                        XToolTipLabelFormatter = null,
                        YToolTipLabelFormatter = null,
                        DataLabelsPosition = DataLabelsPosition.Right,
                        DataLabelsPaint = new SolidColorPaint(SKColors.White),
                        DataLabelsPadding = new LiveChartsCore.Drawing.Padding(4, 2),
                        DataLabelsSize = 20,
                        DataLabelsFormatter = point =>
                        {
                            // knockNumbers is parallel to knockPoints, so a column's index maps to
                            // its ordinal, e.g. the third column is labelled "3".
                            var index = point.Index;
                            if (index < 0 || index >= knockNumbers.Count)
                            {
                                return "";
                            }
                            return knockNumbers[index].ToString();
                        }
                    });
                }
                else
                {
                    var points = BuildSeriesFromLog(item.Field);
                    selectedData[item.Field] = points;
                    series.Add(new LineSeries<ObservablePoint>
                    {
                        Name = item.DisplayName,
                        Values = points,
                        GeometrySize = 0,
                        ScalesYAt = i,
                        LineSmoothness = 0,
                        Stroke = new SolidColorPaint(SKColor.Parse(item.ColorHex), 2f),
                        Fill = null,
                        YToolTipLabelFormatter = point => $"{point.Coordinate.PrimaryValue:0.#}{item.UnitOfMeasure ?? ""}"
                    });
                }
            }

            // Data is stored first because the axis setup, viewport and statistics that follow all
            // read it.
            currentSeriesData = selectedData;
            ConfigureAxesForSelection(selected, selectedData);
            // The viewport must be set before statistics are computed, since they only cover the
            // visible time range.
            UpdateTimeViewport(selectedData);
            DataloggerChart.Series = series.ToArray();
            UpdateOverviewChart(selected, selectedData);
            UpdateVisibleStats();
        }

        private void UpdateOverviewChart(List<CurveOptionItem> selected, Dictionary<DataloggerField, List<ObservablePoint>> selectedData)
        {
            // The overview draws the first selected non-knock curve; with only knocks selected
            // there is no overview line and the panel is hidden.
            var sourceItem = selected.FirstOrDefault(c => c.Field != DataloggerField.KnockCount);
            if (sourceItem == null || !selectedData.TryGetValue(sourceItem.Field, out var sourcePoints) || sourcePoints.Count == 0)
            {
                OverviewChart.Series = [];
                OverviewPanel.IsVisible = false;
                return;
            }

            OverviewPanel.IsVisible = true;
            var overviewSeries = new LineSeries<ObservablePoint>
            {
                Values = sourcePoints,
                GeometrySize = 0,
                LineSmoothness = 0,
                Stroke = new SolidColorPaint(SKColor.Parse(sourceItem.ColorHex), 1f),
                Fill = null
            };

            OverviewChart.Series = [overviewSeries];
            // The thumb is placed after the series is set so it matches the viewport chosen in
            // UpdateChartPreview.
            SyncOverviewThumb();
        }

        private void SyncOverviewThumb()
        {
            // Null axis limits mean the chart shows the whole range, so the thumb then spans the
            // full data time range.
            overviewThumb.Xi = xAxes[0].MinLimit ?? dataTimeMin;
            overviewThumb.Xj = xAxes[0].MaxLimit ?? dataTimeMax;
        }

        private void UpdateDcMotorUnit()
        {
            var dcMotorItem = CurveOptions.FirstOrDefault(c => c.Field == DataloggerField.DcMotorPosition);
            if (dcMotorItem == null) { return; }

            // Compares the stored valve type text with the servo enum name; with no session the
            // result is false and the unit is "V".
            var isServo = CurrentLogSession?.PowerValveType == PowerValveType.POWERVALVE_TYPE_SERVO.ToString();
            dcMotorItem.UnitOfMeasure = isServo ? "%" : "V";
        }

        private void UpdateAvailableCurves()
        {
            var logData = App.LOCAL_DB!.GetLogSessionItems(CurrentLogSession!);

            handleCurveEvents = false;
            foreach (var curve in CurveOptions)
            {
                // Curves with no non-zero value in this log are deselected and disabled while
                // events are suppressed, so the pruning neither triggers chart rebuilds nor
                // rewrites saved settings.
                bool hasData = logData.Any(log => GetFieldValue(log, curve.Field) != 0);
                if (!hasData && curve.Selected)
                {
                    curve.Selected = false;
                }
                curve.Available = hasData;
            }
            handleCurveEvents = true;

            UpdateSelectionUi();
        }

        private void UpdateVisibleStats()
        {
            // Without axis limits the full double range is used, so every point counts toward the
            // statistics.
            double viewMin = xAxes[0].MinLimit ?? double.MinValue;
            double viewMax = xAxes[0].MaxLimit ?? double.MaxValue;

            foreach (var curve in CurveOptions)
            {
                // Curves without stat slots or not selected show "-" in every stat.
                if (curve.Stats.Count == 0 || !curve.Selected)
                {
                    foreach (var stat in curve.Stats)
                    {
                        stat.Value = "-";
                    }
                    continue;
                }

                if (curve.Field == DataloggerField.KnockCount)
                {
                    UpdateKnockStats(curve, viewMin, viewMax);
                    continue;
                }

                if (!currentSeriesData.TryGetValue(curve.Field, out var points) || points.Count == 0)
                {
                    foreach (var stat in curve.Stats)
                    {
                        stat.Value = "-";
                    }
                    continue;
                }

                // Only points inside the visible time range with a value are used, so the figures
                // follow zoom and pan.
                var visible = points.Where(p => p.X >= viewMin && p.X <= viewMax && p.Y != null).ToList();
                if (visible.Count == 0)
                {
                    foreach (var stat in curve.Stats)
                    {
                        stat.Value = "-";
                    }
                    continue;
                }

                double max = visible.Max(p => p.Y!.Value);
                double avg = visible.Average(p => p.Y!.Value);
                double min = visible.Min(p => p.Y!.Value);

                // RPM is shown as whole numbers, the others with one optional decimal, e.g. 7523.6
                // becomes "7524" for RPM and 12.34 becomes "12.3" elsewhere.
                string fmt = curve.Field == DataloggerField.Rpm ? "0" : "0.#";
                string unit = curve.UnitOfMeasure ?? "";
                if (curve.Stats.Count >= 1) { curve.Stats[0].Value = min.ToString(fmt) + unit; }
                if (curve.Stats.Count >= 2) { curve.Stats[1].Value = avg.ToString(fmt) + unit; }
                if (curve.Stats.Count >= 3) { curve.Stats[2].Value = max.ToString(fmt) + unit; }
            }
        }

        /// <summary>
        /// Sets the total knock count over the whole log and points the navigation label at the
        /// knock nearest the view centre.
        /// </summary>
        private void UpdateKnockStats(CurveOptionItem curve, double viewMin, double viewMax)
        {
            if (!currentSeriesData.TryGetValue(DataloggerField.KnockCount, out var knockPoints) || knockPoints.Count == 0)
            {
                if (curve.Stats.Count >= 1) { curve.Stats[0].Value = "0"; }
                curve.NavigationLabel = "-";
                return;
            }

            if (curve.Stats.Count >= 1)
            {
                // The total is over the whole log, not just the visible range.
                curve.Stats[0].Value = knockPoints.Count.ToString();
            }

            // Nearest knock to the view centre by time; with knocks at 10, 40 and 70 s and a view
            // of 30–50 s the centre is 40, so index 1 is chosen and the label reads "2/3".
            double viewCenter = (viewMin + viewMax) / 2.0;
            int closestIndex = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < knockPoints.Count; i++)
            {
                double dist = Math.Abs(knockPoints[i].X!.Value - viewCenter);
                if (dist < bestDistance)
                {
                    bestDistance = dist;
                    closestIndex = i;
                }
            }

            currentKnockIndex = closestIndex;
            curve.NavigationLabel = $"{closestIndex + 1}/{knockPoints.Count}";
        }

        private void KnockNavigate_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
            {
                return;
            }

            // A button tagged "prev" steps back; any other tag steps forward.
            int direction = (btn.Tag?.ToString() == "prev") ? -1 : 1;
            if (!currentSeriesData.TryGetValue(DataloggerField.KnockCount, out var knockPoints) || knockPoints.Count == 0)
            {
                return;
            }

            // Stepping is clamped to the first and last knock, so repeated clicks at either end
            // stay on that knock.
            currentKnockIndex = Math.Clamp(currentKnockIndex + direction, 0, knockPoints.Count - 1);

            double timeCenter = knockPoints[currentKnockIndex].X!.Value;
            double minLimit = xAxes[0].MinLimit ?? dataTimeMin;
            double maxLimit = xAxes[0].MaxLimit ?? dataTimeMax;
            double viewWidth = maxLimit - minLimit;

            // The current window width is kept and centred on the target knock; clamping then may
            // shift it at the data edges.
            double proposedMin = timeCenter - (viewWidth / 2.0);
            double proposedMax = timeCenter + (viewWidth / 2.0);
            // ClampAndApplyViewport recomputes currentKnockIndex as the knock nearest the new view
            // centre. The stepped index is put back, so steps reach knocks near a data edge where
            // the view is pinned and the label shows the knock stepped to.
            int steppedIndex = currentKnockIndex;
            ClampAndApplyViewport(proposedMin, proposedMax);
            currentKnockIndex = steppedIndex;
            DataloggerChart.InvalidateVisual();

            var knockItem = CurveOptions.FirstOrDefault(c => c.Field == DataloggerField.KnockCount);
            if (knockItem != null)
            {
                knockItem.NavigationLabel = $"{currentKnockIndex + 1}/{knockPoints.Count}";
            }
        }

        /// <summary>
        /// Maps a curve to its column in a log item; null means the field has no value for that
        /// item, and BuildSeriesFromLog skips such items.
        /// </summary>
        private static double? GetFieldValue(EngineLogItem log, DataloggerField field)
            => field switch
            {
                DataloggerField.Rpm => log.RPM,
                DataloggerField.TimingAdvance => (double?)log.TimingAngle,
                DataloggerField.BoardVin => log.BoardVin,
                DataloggerField.Tps => log.SensorTps,
                DataloggerField.DcMotorPosition => log.DcMotorPosition,
                DataloggerField.Thermocouple => log.SensorThermocouple,
                DataloggerField.GearVolts => log.GearVolt,
                DataloggerField.EngineTemperature => log.SensorEngineTemperature,
                DataloggerField.AirPressure => log.SensorAirPressure,
                DataloggerField.LambdaSensor => log.SensorLambda,
                DataloggerField.KnockCount => log.KnocksCount,
                _ => null
            };

        private List<ObservablePoint> BuildKnockEventSeries(out List<int> knockNumbers)
        {
            var points = new List<ObservablePoint>();
            knockNumbers = new List<int>();
            var logItems = App.LOCAL_DB!.GetLogSessionItems(CurrentLogSession!);

            // Knock events are detected from the cumulative counter: each rise over the previous
            // item adds one point at that time with Y = 1.
            uint previousCount = 0;
            int knockIndex = 0;
            foreach (var log in logItems)
            {
                uint currentCount = log.KnocksCount ?? 0;
                // Counts 0, 0, 2, 2, 3 give events at the third and fifth items, numbered 1 and 2;
                // a rise of 2 in one step still counts as one event, and a drop does not count.
                if (currentCount > previousCount)
                {
                    knockIndex++;
                    // Milliseconds are converted to seconds, the x unit of the chart, e.g. 2500 ms
                    // becomes 2.5.
                    points.Add(new ObservablePoint(log.TimeOffsetMillisec / 1000.0, 1));
                    knockNumbers.Add(knockIndex);
                }
                previousCount = currentCount;
            }

            return points;
        }

        private List<ObservablePoint> BuildSeriesFromLog(DataloggerField field)
        {
            var points = new List<ObservablePoint>();
            var logData = App.LOCAL_DB!.GetLogSessionItems(CurrentLogSession!);

            foreach (var log in logData)
            {
                var value = GetFieldValue(log, field);
                if (value != null)
                {
                    // One point per log item with a value, at its time offset in seconds.
                    points.Add(new ObservablePoint(log.TimeOffsetMillisec / 1000.0, value.Value));
                }
            }

            return points;
        }

        private void ConfigureAxesForSelection(
            List<CurveOptionItem> selected,
            Dictionary<DataloggerField, List<ObservablePoint>> selectedData)
        {
            for (int i = 0; i < yAxes.Length; i++)
            {
                var axis = yAxes[i];

                // Axes beyond the number of selected curves are hidden so unused slots take no
                // space.
                if (i >= selected.Count)
                {
                    axis.IsVisible = false;
                    continue;
                }

                var item = selected[i];
                // dataPoints stays null when the field has no entry; the timing case then falls
                // back to 0.
                selectedData.TryGetValue(item.Field, out var dataPoints);
                ConfigureAxisForField(axis, item, selected.Count, i, dataPoints);
            }
        }

        private Axis CreateLeftAxis(string name)
        {
            return new Axis
            {
                Name = name,
                Position = AxisPosition.Start,
                LabelsAlignment = Align.Middle,
                Labeler = FormatGenericAxis,
                MinStep = DefaultAxisStep,
                IsVisible = false,
                TextSize = AxisLabelTextSize,
                NameTextSize = AxisNameTextSize,
                Padding = new LiveChartsCore.Drawing.Padding(1, 0, 1, 0)
            };
        }

        private void ConfigureAxisForField(
            Axis axis,
            CurveOptionItem item,
            int selectedCount,
            int axisIndex,
            List<ObservablePoint>? dataPoints)
        {
            axis.IsVisible = true;
            axis.Position = AxisPosition.Start;
            // With two or more curves the short axis title is used to save space.
            axis.Name = selectedCount >= 2 ? item.AxisShortTitle : item.AxisTitle;
            axis.LabelsAlignment = Align.Middle;
            axis.LabelsPaint = new SolidColorPaint(SKColor.Parse(item.ColorHex));
            axis.NamePaint = new SolidColorPaint(SKColor.Parse(item.ColorHex));
            // Only the first axis draws grid separators, so several visible axes do not stack
            // their grids.
            axis.SeparatorsPaint = axisIndex == 0
                ? new SolidColorPaint(SKColor.Parse("#2A2F3A"), 1f)
                : new SolidColorPaint(SKColors.Transparent, 0f);

            switch (item.Field)
            {
                // Fixed range from 0 to the application's RPM limit, labelled in thousands by
                // FormatRpmK.
                case DataloggerField.Rpm:
                    axis.MinLimit = 0;
                    axis.MaxLimit = App.RPM_LIMIT_MAX;
                    axis.MinStep = RpmAxisStep;
                    axis.Labeler = FormatRpmK;
                    break;
                case DataloggerField.TimingAdvance:
                    // Range follows the data with a 5° margin each side, e.g. timing from -3 to 35
                    // gives an axis from -8 to 40.
                    double timingMin = dataPoints?.Min(p => p.Y.GetValueOrDefault()) ?? 0;
                    double timingMax = dataPoints?.Max(p => p.Y.GetValueOrDefault()) ?? 0;
                    axis.MinLimit = timingMin - TimingAxisMarginDegrees;
                    axis.MaxLimit = timingMax + TimingAxisMarginDegrees;
                    axis.MinStep = GenericAxisStep;
                    axis.Labeler = value => $"{value:0.#}°";
                    break;
                case DataloggerField.BoardVin:
                    axis.MinLimit = 0;
                    axis.MaxLimit = 10;
                    axis.MinStep = 1;
                    axis.Labeler = value => $"{value:0.#}";
                    break;
                case DataloggerField.Tps:
                    axis.MinLimit = 0;
                    axis.MaxLimit = 100;
                    axis.MinStep = 10;
                    axis.Labeler = value => $"{value:0.#}%";
                    break;
                // The knock axis stays hidden with range 0–2, so the Y = 1 columns reach half the
                // plot height.
                case DataloggerField.KnockCount:
                    axis.IsVisible = false;
                    axis.MinLimit = 0;
                    axis.MaxLimit = 2;
                    break;
                default:
                    // Other fields let the chart fit the range to the data.
                    axis.MinLimit = null;
                    axis.MaxLimit = null;
                    axis.MinStep = GenericAxisStep;
                    axis.Labeler = FormatGenericAxis;
                    break;
            }
        }

        private void UpdateTimeViewport(Dictionary<DataloggerField, List<ObservablePoint>> selectedData)
        {
            // The time range spans every selected series, including knock columns.
            var allPoints = selectedData.Values.SelectMany(v => v).ToList();
            if (allPoints.Count == 0)
            {
                ResetTimeViewport();
                return;
            }

            dataTimeMin = allPoints.Min(p => p.X!.Value);
            dataTimeMax = allPoints.Max(p => p.X!.Value);

            double dataWindow = Math.Max(0.0, dataTimeMax - dataTimeMin);
            // All points at one instant: a fixed window of MinTimeWindowSeconds is shown from that
            // time.
            if (dataWindow <= 0)
            {
                xAxes[0].MinLimit = dataTimeMin;
                xAxes[0].MaxLimit = dataTimeMin + MinTimeWindowSeconds;
                return;
            }

            // Without limits the current view is the whole data range; ClampAndApplyViewport below
            // then narrows it, e.g. data from 0 to 200 s gives a view of 0 to 60 s.
            double currentMin = xAxes[0].MinLimit ?? dataTimeMin;
            double currentMax = xAxes[0].MaxLimit ?? dataTimeMax;
            double currentWindow = Math.Max(0.001, currentMax - currentMin);

            double initialWindow = Math.Min(MaxTimeWindowSeconds, dataWindow);

            // Logs shorter than the minimum window are shown whole, e.g. data from 0 to 4 s gives
            // a view of exactly 0 to 4 s.
            if (initialWindow < MinTimeWindowSeconds)
            {
                xAxes[0].MinLimit = dataTimeMin;
                xAxes[0].MaxLimit = dataTimeMax;
                return;
            }

            // A view wider than the data or outside it, as left by a previous log, is replaced by
            // the leading window; otherwise the current view is kept and only clamped.
            if (currentWindow > dataWindow || currentMin < dataTimeMin || currentMax > dataTimeMax)
            {
                xAxes[0].MinLimit = dataTimeMin;
                xAxes[0].MaxLimit = dataTimeMin + initialWindow;
            }
            else
            {
                ClampAndApplyViewport(currentMin, currentMax);
            }
        }

        private void ResetTimeViewport()
        {
            // Zeroed bounds make the wheel, pan and overview handlers return early, because they
            // need a positive data range.
            dataTimeMin = 0;
            dataTimeMax = 0;
            xAxes[0].MinLimit = null;
            xAxes[0].MaxLimit = null;
        }

        private async void ButtonDownload_Click(object? sender, RoutedEventArgs e)
        {
            if (AppState.ConnectedDevice != null)
            {
                // The loading dialog stays up until the completion handler hides it.
                AppState.MainView.ShowLoadingDialog(null);
                var logDownloadCommandProcessor = new LogDownloadCommandProcessor(App.LOCAL_DB!);
                logDownloadCommandProcessor.CommandProgressed += CommandProgressed;
                logDownloadCommandProcessor.CommandCompleted += LogDownloadCommandProcessor_Completed;
                logDownloadCommandProcessor.Start();
            }
            else
            {
                var dialogMessage = new MessageDialog(AppState.MainView, "Please connect an Unit to download the logs", MessageDialog.DialogIcon.DownAndUp);
                await AppState.MainView.OpenDialog(dialogMessage);
            }
        }

        private void LogDownloadCommandProcessor_Completed(object? sender, CommandProcessor<LogDownloadCommandProcessor.LogDownloadCommandResultData>.CommandCompletedEventArgs e)
        {
            // When the base handling returns true, nothing further is done here.
            if (this.HandleCommandProcessorResult(e)) { return; }

            // The rest runs on the UI thread because it changes the bound log list, the selection
            // and dialogs.
            Dispatcher.UIThread.Post(() =>
            {
                // Ids from before the refresh let the entries added by the download be flagged as
                // new.
                var previousIds = _selectableLogsViewModel!.SelectableLogs.Select(l => l.Id).ToHashSet();
                bool hadSelection = _selectableLogsViewModel.SelectedLogItem != null;

                RefreshRecordsViewModel();
                foreach (var log in _selectableLogsViewModel.SelectableLogs)
                {
                    if (!previousIds.Contains(log.Id))
                    {
                        log.IsNew = true;
                    }
                }

                // A download into an empty selection opens the first log, which is the newest
                // because the list is sorted newest first.
                if (!hadSelection && _selectableLogsViewModel.SelectableLogs.Count > 0)
                {
                    _selectableLogsViewModel.SelectedLogItem = _selectableLogsViewModel.SelectableLogs.FirstOrDefault();
                }

                AppState.MainView.HideLoadingDialog();
                AppState.MainView.ShowSnackMessage("All logs have been downloaded");
            });
        }

        private async void MenuDelete_Click(object? sender, RoutedEventArgs e)
        {
            var dialogMessage = new MessageDialog(
                AppState.MainView,
                l18n.Resources.DoYouReallyWantToDeleteThisLog,
                MessageDialog.DialogIcon.Warning,
                [MessageDialog.DialogButtonType.Yes, MessageDialog.DialogButtonType.No]);

            var result = await AppState.MainView.OpenDialog(dialogMessage);
            if (result.Type == DialogResult.ResultType.Yes)
            {
                // After deleting, the newest remaining log is selected; with none left the
                // selection is not changed here.
                App.LOCAL_DB!.DeleteLogSession(CurrentLogSession!);
                RefreshRecordsViewModel();
                
                if (_selectableLogsViewModel!.SelectableLogs.Count > 0)
                {
                    _selectableLogsViewModel.SelectedLogItem = _selectableLogsViewModel.SelectableLogs[0];
                }
            }
        }

        private void DataloggerChart_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
        {
            if (DataloggerChart.Series == null || DataloggerChart.Series.Count() == 0)
            {
                return;
            }

            var delta = e.Delta.Y;
            if (delta == 0)
            {
                return;
            }

            double totalDataWindow = Math.Max(0.0, dataTimeMax - dataTimeMin);
            if (totalDataWindow <= 0)
            {
                return;
            }

            double currentMin = xAxes[0].MinLimit ?? dataTimeMin;
            double currentMax = xAxes[0].MaxLimit ?? dataTimeMax;
            double currentWindow = Math.Max(0.001, currentMax - currentMin);

            // Zoom bounds shrink to the data length for short logs; when the two bounds are equal,
            // as with a log under 5 s, zooming does nothing.
            double minViewWindow = Math.Min(MinTimeWindowSeconds, totalDataWindow);
            double maxViewWindow = Math.Min(MaxTimeWindowSeconds, totalDataWindow);
            if (maxViewWindow <= 0)
            {
                return;
            }

            if (Math.Abs(maxViewWindow - minViewWindow) < 0.0001)
            {
                return;
            }

            double proposedWindow = delta > 0
                ? currentWindow * ZoomFactor
                : currentWindow / ZoomFactor;
            // Clamped so zoom stops at 5 s and at 60 s or the data length.
            proposedWindow = Math.Clamp(proposedWindow, minViewWindow, maxViewWindow);

            // Once at a limit the window no longer changes, so the redraw is skipped.
            if (Math.Abs(proposedWindow - currentWindow) < 0.0001)
            {
                return;
            }

            // Width is floored at 1 to avoid dividing by zero before layout has run.
            double width = Math.Max(1, DataloggerChart.Bounds.Width);
            double ratio = Math.Clamp(e.GetPosition(DataloggerChart).X / width, 0, 1);
            // Zooming keeps the time under the cursor at the same place on screen: with a 40 s
            // view from 100 s and the cursor at a quarter of the width, the anchor is 110 s, and
            // zooming in to 34 s gives 101.5–135.5 s.
            double anchor = currentMin + currentWindow * ratio;

            double proposedMin = anchor - proposedWindow * ratio;
            double proposedMax = proposedMin + proposedWindow;

            ClampAndApplyViewport(proposedMin, proposedMax);
            DataloggerChart.InvalidateVisual();
            e.Handled = true;
        }

        private void DataloggerChart_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var currentPoint = e.GetCurrentPoint(DataloggerChart);
            if (!currentPoint.Properties.IsLeftButtonPressed)
            {
                return;
            }

            if (DataloggerChart.Series == null || DataloggerChart.Series.Count() == 0)
            {
                return;
            }

            // Panning starts only with the left button and with series drawn; capturing the
            // pointer keeps move events coming while it leaves the chart.
            isChartPanning = true;
            lastPanPoint = e.GetPosition(DataloggerChart);
            e.Pointer.Capture(DataloggerChart);
            e.Handled = true;
        }

        private void DataloggerChart_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (!isChartPanning)
            {
                return;
            }

            var currentPoint = e.GetPosition(DataloggerChart);
            double deltaX = currentPoint.X - lastPanPoint.X;
            lastPanPoint = currentPoint;

            double currentMin = xAxes[0].MinLimit ?? dataTimeMin;
            double currentMax = xAxes[0].MaxLimit ?? dataTimeMax;
            double currentWindow = Math.Max(0.001, currentMax - currentMin);

            double dataWindow = Math.Max(0.0, dataTimeMax - dataTimeMin);
            // Nothing to pan when the whole log already fits in the view.
            if (dataWindow <= currentWindow)
            {
                return;
            }

            double width = Math.Max(1, DataloggerChart.Bounds.Width);
            // Pixels become seconds at the current scale: 100 px of an 800 px chart over a 40 s
            // window is 5 s.
            double deltaSeconds = (deltaX / width) * currentWindow;
            // The window moves opposite to the drag, so dragging right shows earlier data.
            double proposedMin = currentMin - deltaSeconds;
            double proposedMax = currentMax - deltaSeconds;

            ClampAndApplyViewport(proposedMin, proposedMax);
            e.Handled = true;
        }

        private void DataloggerChart_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            EndChartPan(e);
        }

        private void DataloggerChart_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
        {
            // Capture can be lost without a release event; clearing the flag stops stale moves
            // from panning.
            isChartPanning = false;
        }

        private void EndChartPan(PointerEventArgs e)
        {
            if (!isChartPanning)
            {
                return;
            }

            isChartPanning = false;
            e.Pointer.Capture(null);
        }

        private void OverviewChart_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var currentPoint = e.GetCurrentPoint(OverviewChart);
            if (!currentPoint.Properties.IsLeftButtonPressed)
            {
                return;
            }

            // Overview navigation needs a positive data range, which is false after
            // ResetTimeViewport.
            if (dataTimeMax <= dataTimeMin)
            {
                return;
            }

            isOverviewPanning = true;
            // A press jumps the view straight to that spot, and later moves keep it under the
            // pointer.
            MoveViewportToOverviewPosition(e);
            e.Pointer.Capture(OverviewChart);
            e.Handled = true;
        }

        private void OverviewChart_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (!isOverviewPanning)
            {
                return;
            }

            MoveViewportToOverviewPosition(e);
            e.Handled = true;
        }

        private void OverviewChart_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (!isOverviewPanning)
            {
                return;
            }

            isOverviewPanning = false;
            e.Pointer.Capture(null);
        }

        private void MoveViewportToOverviewPosition(PointerEventArgs e)
        {
            const double MinimumWidth = 1;
            double width = Math.Max(MinimumWidth, OverviewChart.Bounds.Width);
            double normalized = Math.Clamp(e.GetPosition(OverviewChart).X / width, 0, 1);
            double dataWindow = Math.Max(0.0, dataTimeMax - dataTimeMin);
            // The pointer's fraction of the overview width maps to a time over the full range; at
            // 75% of a 0–200 s log this is 150 s.
            double anchor = dataTimeMin + (dataWindow * normalized);

            double currentMin = xAxes[0].MinLimit ?? dataTimeMin;
            double currentMax = xAxes[0].MaxLimit ?? dataTimeMax;
            double currentWindow = Math.Max(0.001, currentMax - currentMin);

            // The current width is kept and centred on that time, so a 40 s view becomes 130–170 s
            // before clamping.
            double proposedMin = anchor - (currentWindow / 2.0);
            double proposedMax = proposedMin + currentWindow;
            ClampAndApplyViewport(proposedMin, proposedMax);
        }

        /// <summary>
        /// The single place that sets the x-axis limits from user input; it also moves the overview
        /// thumb and refreshes statistics, so every navigation path keeps them in step.
        /// </summary>
        private void ClampAndApplyViewport(double proposedMin, double proposedMax)
        {
            double dataWindow = Math.Max(0.0, dataTimeMax - dataTimeMin);
            // With no positive data range the view is pinned to the bounds.
            if (dataWindow <= 0)
            {
                xAxes[0].MinLimit = dataTimeMin;
                xAxes[0].MaxLimit = dataTimeMax;
                return;
            }

            double proposedWindow = Math.Max(0.001, proposedMax - proposedMin);
            double maxViewWindow = Math.Min(MaxTimeWindowSeconds, dataWindow);
            double minViewWindow = Math.Min(MinTimeWindowSeconds, dataWindow);
            // Zoom bounds are applied here too, so callers may propose any width; under 5 s of
            // data the window is the whole log.
            proposedWindow = Math.Clamp(proposedWindow, minViewWindow, maxViewWindow);

            double min = proposedMin;
            double max = min + proposedWindow;

            // A view past the start is moved right and one past the end moved left, keeping its
            // width: with data from 0 to 30 s, 25–45 s becomes 10–30 s.
            if (min < dataTimeMin)
            {
                min = dataTimeMin;
                max = min + proposedWindow;
            }

            if (max > dataTimeMax)
            {
                max = dataTimeMax;
                min = max - proposedWindow;
            }

            // Keeps the minimum from going below the data start after the end shift.
            if (min < dataTimeMin)
            {
                min = dataTimeMin;
            }

            // Guards against an inverted range after the corrections above.
            if (max < min)
            {
                max = min + Math.Min(proposedWindow, dataWindow);
            }

            xAxes[0].MinLimit = min;
            xAxes[0].MaxLimit = max;
            SyncOverviewThumb();
            UpdateVisibleStats();
        }

        /// <summary>
        /// Axis labels in thousands: 12500 becomes "12.5k", 500 stays "500", and 0 is "0".
        /// </summary>
        private static string FormatRpmK(double value)
        {
            if (value == 0)
            {
                return "0";
            }

            if (Math.Abs(value) >= 1000)
            {
                return $"{value / 1000.0:0.#}k";
            }

            return $"{value:0}";
        }

        /// <summary>
        /// Fewer decimals as the size grows: 1234.5 gives "1235", 123.4 gives "123", 12.34 gives
        /// "12.3" and 1.234 gives "1.23".
        /// </summary>
        private static string FormatGenericAxis(double value)
        {
            if (Math.Abs(value) >= 1000)
            {
                return $"{value:0}";
            }

            return Math.Abs(value) switch
            {
                >= 100 => $"{value:0}",
                >= 10 => $"{value:0.#}",
                _ => $"{value:0.##}"
            };
        }

        protected LogsViewModel? SelectableLogsViewModel => _selectableLogsViewModel;

        /// <summary>
        /// Member names are written to settings by SaveSelectedFields and matched back on restore,
        /// so they act as persisted keys.
        /// </summary>
        public enum DataloggerField
        {
            Rpm,
            TimingAdvance,
            BoardVin,
            Tps,
            DcMotorPosition,
            Thermocouple,
            GearVolts,
            EngineTemperature,
            AirPressure,
            LambdaSensor,
            KnockCount
        }

        /// <summary>
        /// One labelled statistic for a curve; the value shows "-" until computed, and a change is
        /// announced only when the text differs.
        /// </summary>
        public class StatItem : INotifyPropertyChanged
        {
            private string value = "-";

            public string Label { get; }

            public string Value
            {
                get => value;
                set
                {
                    if (this.value == value)
                    {
                        return;
                    }
                    this.value = value;
                    OnPropertyChanged();
                }
            }

            public StatItem(string label)
            {
                Label = label;
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Bindable state for one curve in the picker: selection, availability, unit, statistic
        /// slots and the knock navigation label.
        /// </summary>
        public class CurveOptionItem : INotifyPropertyChanged
        {
            private bool selected;
            private string? unitOfMeasure;

            public DataloggerField Field { get; }
            public string DisplayName { get; }
            public string ColorHex { get; }
            public string? UnitOfMeasure
            {
                get => unitOfMeasure;
                set
                {
                    if (unitOfMeasure == value)
                    {
                        return;
                    }
                    unitOfMeasure = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Statistics are shown only for selected curves that have stat slots; the Selected
            /// setter raises a change for this as well.
            /// </summary>
            public bool StatsVisible => Selected && Stats.Count > 0;

            public bool HasNavigation { get; set; }

            private string navigationLabel = "-";
            public string NavigationLabel
            {
                get => navigationLabel;
                set
                {
                    if (navigationLabel == value)
                    {
                        return;
                    }
                    navigationLabel = value;
                    OnPropertyChanged();
                }
            }

            public string AxisTitle => DisplayName;
            /// <summary>
            /// Used as the axis name when two or more curves are shown.
            /// </summary>
            public string AxisShortTitle => Field switch
            {
                DataloggerField.Rpm => "RPM",
                DataloggerField.TimingAdvance => "Timing",
                DataloggerField.BoardVin => "Board voltage",
                DataloggerField.Tps => "TPS",
                DataloggerField.DcMotorPosition => "DC Motor Position",
                DataloggerField.GearVolts => "Gear Position",
                DataloggerField.Thermocouple => "EGT Thermocouple",
                DataloggerField.EngineTemperature => "ECT NTC",
                DataloggerField.AirPressure => "Air Pressure",
                DataloggerField.LambdaSensor => "Lambda",
                DataloggerField.KnockCount => "Knocks",
                _ => DisplayName
            };

            public bool Selected
            {
                get => selected;
                set
                {
                    if (selected == value)
                    {
                        return;
                    }
                    selected = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(StatsVisible));
                }
            }

            private bool available = true;
            public bool Available
            {
                get => available;
                set
                {
                    if (available == value)
                    {
                        return;
                    }
                    available = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Slots are created from the constructor's labels and filled in that order as min,
            /// avg, max, or a single total for knocks.
            /// </summary>
            public ObservableCollection<StatItem> Stats { get; } = new();

            public CurveOptionItem(
                DataloggerField field,
                string displayName,
                string colorHex,
                bool selected,
                string[]? statLabels = null,
                bool hasNavigation = false,
                string? unitOfMeasure = null)
            {
                Field = field;
                DisplayName = displayName;
                ColorHex = colorHex;
                UnitOfMeasure = unitOfMeasure;
                HasNavigation = hasNavigation;
                // Set before the stat slots are added, so StatsVisible computed at this point is
                // false.
                Selected = selected;
                if (statLabels != null)
                {
                    foreach (var label in statLabels)
                    {
                        Stats.Add(new StatItem(label));
                    }
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Logs Select Com box

        /// <summary>
        /// Holds the log list and the selection that drives loading a session in the view.
        /// </summary>
        protected class LogsViewModel : INotifyPropertyChanged
        {
            private ObservableCollection<SelectableLogItem> _selectableLogs;
            private SelectableLogItem? _selectedLogItem;
            public bool SkipNextChange;
            private SelectableLogItem? _previousSelectedLogItem;

            public ObservableCollection<SelectableLogItem> SelectableLogs
            {
                get => _selectableLogs;
                private set
                {
                    _selectableLogs = value;
                }
            }

            public SelectableLogItem? SelectedLogItem
            {
                get => _selectedLogItem;
                set
                {
                    // The comparison is by reference, since == is not overloaded; setting the same
                    // object again raises no event unless the selection was null.
                    bool hasChanged = value != _selectedLogItem || _selectedLogItem == null;
                    if (_selectedLogItem != null)
                    {
                        // The previous selection is kept as a copy with the same Id and Name,
                        // which CancelSelection assigns back.
                        _previousSelectedLogItem = new SelectableLogItem(_selectedLogItem.Id, _selectedLogItem.Name);
                    }
                    _selectedLogItem = value;
                    if (hasChanged) { OnPropertyChanged(nameof(SelectedLogItem)); }
                    // Cleared after every assignment, including the one made by CancelSelection.
                    SkipNextChange = false;
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;
            protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            public void CancelSelection()
            {
                this.SkipNextChange = true;
                this.SelectedLogItem = _previousSelectedLogItem;
            }

            public LogsViewModel()
            {
                SelectableLogs = new ObservableCollection<SelectableLogItem>();
            }
        }

        /// <summary>
        /// A log entry in the picker; equality and hash use only Id, so two entries with the same
        /// Id match in hash sets and Equals.
        /// </summary>
        protected class SelectableLogItem : INotifyPropertyChanged, IEquatable<SelectableLogItem>
        {
            private bool isNew;

            public long Id { get; set; }
            public string Name { get; set; }

            public bool IsNew
            {
                get => isNew;
                set
                {
                    if (isNew == value) { return; }
                    isNew = value;
                    // DisplayName depends on IsNew, so a change to it is announced too.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNew)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
                }
            }

            public SelectableLogItem(long id, string name)
            {
                Id = id;
                Name = name;
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            public bool Equals(SelectableLogItem? other)
            {
                if (other == null) { return false; }
                return other.Id == this.Id;
            }

            public override int GetHashCode()
            {
                return this.Id.GetHashCode();
            }

            public override string ToString()
            {
                // The text is "#" plus the id, followed by " - " and the name when a name is set,
                // e.g. "#7 - Track" or "#7".
                return string.IsNullOrEmpty(this.Name)
                    ? $"#{this.Id}" : $"#{this.Id} - {this.Name}";
            }

            public string DisplayName
            {
                get
                {
                    var baseName = ToString();
                    // Entries added by the latest download get a " (new)" suffix.
                    return isNew ? $"{baseName} (new)" : baseName;
                }
            }
        }
        #endregion

    }
}
