/*
 * Turns a timing map into LiveCharts line-chart state, with RPM on the X axis and timing angle on
 * the Y axis. SetMap copies the map's RPM and TimingAngle arrays into observable points and
 * subscribes to each one. After that, any change to a point, whether from SetPoint or from a
 * handler, writes the whole point list back into that same map object. SetTimingMargin widens the
 * Y axis so every point stays visible. The tooltip subclass shows point markers and a one-line
 * tooltip, and the editable subclass re-raises pointer down, hover and hover-lost on a point as
 * events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using TalmeLia.l18n;
using TalmeLia.Models.Maps;
using LiveChartsCore.Kernel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TalmeLia.ViewModels
{
    public class TimingMapPlotViewModel : ObservableObject
    {

        /// <summary>
        /// Null until SetMap runs. PointChanged writes edits back into this object, so the map is
        /// changed in place.
        /// </summary>
        protected TimingMap SourceMap;

        /// <summary>
        /// This is the same collection assigned as the series' Values, so SetMap's Clear and Add
        /// calls change what the line shows.
        /// </summary>
        protected ObservableCollection<ObservablePoint> MapPoints { get; set; }

        public ObservableCollection<ISeries> Series { get; set; }
        public ObservableCollection<ICartesianAxis> XAxes { get; set; }
        public ObservableCollection<ICartesianAxis> YAxes { get; set; }

        /// <summary>
        /// Hex strings parsed by SKColor.Parse: the line and markers, the axis labels, and the grid
        /// separators.
        /// </summary>
        protected readonly string COLOR_VALUES = "#FFFFFF";
        protected readonly string COLOR_LABELS = "#bcbcbc";
        protected readonly string COLOR_LINES = "#4F4F4F";

        public TimingMapPlotViewModel()
        {
            MapPoints = new();
            Series = new()
            {
              new LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint>
              {
                        // GeometrySize 0 and null tooltip formatters give a plain line here; the
                        // subclasses override them.
                        Values = MapPoints,
                        Fill = null,
                        Stroke = new SolidColorPaint(SKColor.Parse(COLOR_VALUES), 4),
                        GeometrySize = 0,
                        GeometryFill = null,
                        GeometryStroke = new SolidColorPaint(SKColor.Parse(COLOR_VALUES)),
                        DataPadding = new LiveChartsCore.Drawing.LvcPoint(0,0),
                        DataLabelsPadding = new LiveChartsCore.Drawing.Padding(0),
                        LineSmoothness = 0,
                        XToolTipLabelFormatter = null,
                        YToolTipLabelFormatter = null,
              }
            };
            XAxes = new()
            {
                new LiveChartsCore.SkiaSharpView.Axis()
                {
                    Name = Resources.RPM,
                    LabelsAlignment = LiveChartsCore.Drawing.Align.End,
                    LabelsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LABELS)),
                    Labeler = value =>
                    {
                        // For example, 800 gives "800", 2000 gives "2k" and 2500 gives "2.5k".
                        if (Math.Abs(value) < 1000)
                        {
                            return value.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        var thousands = value / 1000;
                        // The tolerance keeps floating-point leftovers in the remainder from
                        // switching whole thousands to the fractional format.
                        var format = Math.Abs(thousands % 1) < 1e-9 ? "0" : "0.#";
                        return thousands.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "k";
                    },
                    MinStep = 2000,
                    NameTextSize = 10,
                    TextSize = 10,
                    SeparatorsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LINES)),
                    MinLimit = App.RPM_LIMIT_MIN,
                    MaxLimit = App.RPM_LIMIT_MAX,
                }
            };
            YAxes = new()
            {
                new LiveChartsCore.SkiaSharpView.Axis()
                {
                    Name = Resources.Timing,
                    LabelsAlignment = LiveChartsCore.Drawing.Align.End,
                    LabelsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LABELS)),
                    Labeler = value => value.ToString() + "°",
                    MinStep = 5,
                    NameTextSize = 10,
                    TextSize = 10,
                    SeparatorsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LINES)),
                    MinLimit = (double)App.TIMING_LIMIT_MIN,
                    MaxLimit = (double)App.TIMING_LIMIT_MAX
                }
            };
        }

        public void SetMap(TimingMap m)
        {
            // Old points are unsubscribed after the new map is stored, so discarded points can no
            // longer write into either map.
            SourceMap = m;
            foreach (var p in MapPoints)
            {
                p.PropertyChanged -= PointChanged;
            }
            MapPoints.Clear();
            // A null map leaves the chart empty.
            if (SourceMap != null)
            {
                for (var i = 0; i < SourceMap.PointsCount; i++)
                {
                    // Entry i of RPM and TimingAngle form one point, so both arrays need at least
                    // PointsCount entries. Each point is subscribed only after it is built, so
                    // building it does not trigger a write-back.
                    var newPoint = new ObservablePoint((double)SourceMap.RPM[i], (double)SourceMap.TimingAngle[i]);
                    MapPoints.Add(newPoint);
                    newPoint.PropertyChanged += PointChanged;
                }
            }
        }

        public void SetPoint(int index, uint rpm, decimal timing)
        {
            // The index is 1-based: index 1 maps to MapPoints[0], and 0 or anything above Count
            // throws. Setting X and then Y raises PointChanged twice, and each time the whole map
            // is rewritten.
            var idx = index - 1;
            if (idx >= 0 && idx < MapPoints.Count)
            {
                MapPoints[idx].X = rpm;
                MapPoints[idx].Y = (double)timing;
            } else
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>
        /// Ignores the sender and copies every point, in order, into SourceMap. This relies on
        /// MapPoints staying index-aligned with the map arrays. X is cast to uint, which drops any
        /// fraction.
        /// </summary>
        private void PointChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var idx = 0;
            foreach (var p in MapPoints)
            {
                SourceMap.RPM[idx] = (uint)p.X;
                SourceMap.TimingAngle[idx] = (decimal)p.Y;
                idx++;
            }
        }

        public void SetTimingMargin(decimal min, decimal max)
        {
            var minVal = min;
            var maxVal = max;
            // The map's own extremes are merged in so stored points are never cut off. For
            // example, with min 10, max 30 and map timings from 8 to 35, the limits become 3 and
            // 40 when MinStep is 5.
            if (SourceMap != null && SourceMap.PointsCount > 0)
            {
                minVal = Math.Min(minVal, SourceMap.MinTiming);
                maxVal = Math.Max(maxVal, SourceMap.MaxTiming);
            }
            // Padding by one MinStep on each side, with the lower limit clamped at 0.
            YAxes[0].MinLimit = Math.Max((double)minVal - YAxes[0].MinStep, 0);
            YAxes[0].MaxLimit = (double)maxVal + YAxes[0].MinStep;
        }
    }


    public class TooltipTimingMapPlotViewModel : TimingMapPlotViewModel
    {
        public TooltipTimingMapPlotViewModel() : base()
        {
            var plot = Series[0] as LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint>;
            // Makes the point markers visible, so there are geometries the pointer can hit.
            plot.GeometrySize = 12;
            plot.XToolTipLabelFormatter = (point) =>
            {
                // An empty X part leaves the Y formatter's text as the whole tooltip line.
                return string.Empty;
            };
            plot.YToolTipLabelFormatter = (point) =>
            {
                // Reads MapPoints by the chart index, so the tooltip shows current values, for
                // example "3000 RPM, 12.5°".
                return MapPoints[point.Index].X.ToString() + " RPM, " +
                    ((decimal)MapPoints[point.Index].Y!).ToString("F1", App.FLOAT_FORMAT_1) + "°";
            };
        }
    }

    public class EditableTimingMapPlotViewModel : TooltipTimingMapPlotViewModel
    {

        /// <summary>
        /// Index is 0-based into MapPoints, unlike SetPoint's 1-based index. Point is the live
        /// subscribed object, so a handler that changes it writes straight back to the map.
        /// </summary>
        public class PointEventArgs
        {
            public PointEventArgs(int i, ObservablePoint p)
            {
                Index = i;
                Point = p;
            }
            public int Index { get; private set; }
            public LiveChartsCore.Defaults.ObservablePoint Point { get; private set; }
        }

        public EditableTimingMapPlotViewModel() : base()
        {
            var plot = Series[0] as LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint>;
            // The three pointer events are forwarded as PointClicked, PointHover and PointLeaved,
            // each with this object as the sender.
            plot.ChartPointPointerDown += Lines_ChartPointPointerDown;
            plot.ChartPointPointerHover += Lines_ChartPointPointerHover;
            plot.ChartPointPointerHoverLost += Lines_ChartPointPointerHoverLost;
        }

        /// <summary>
        /// These events may have no subscribers, so they are raised with ?.Invoke.
        /// </summary>
        public event EventHandler<PointEventArgs> PointClicked;
        public event EventHandler<PointEventArgs> PointHover;
        public event EventHandler<PointEventArgs> PointLeaved;

        private void Lines_ChartPointPointerHover(IChartView chart, ChartPoint<ObservablePoint, CircleGeometry, LabelGeometry> point)
        {
            var p = MapPoints[point.Index];
            PointHover?.Invoke(this, new PointEventArgs(point.Index, p));
        }

        private void Lines_ChartPointPointerHoverLost(IChartView chart, ChartPoint<ObservablePoint, CircleGeometry, LabelGeometry> point)
        {
            var p = MapPoints[point.Index];
            PointLeaved?.Invoke(this, new PointEventArgs(point.Index, p));
        }

        private void Lines_ChartPointPointerDown(IChartView chart, ChartPoint<ObservablePoint, CircleGeometry, LabelGeometry> point)
        {
            var p = MapPoints[point.Index];
            PointClicked?.Invoke(this, new PointEventArgs(point.Index, p));
        }
    }
}
