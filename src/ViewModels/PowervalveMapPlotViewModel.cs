/*
 * Plots a power valve map as a single line chart of RPM against aperture percent and keeps the
 * plotted points and the map's arrays in step. SetMap builds one observable point per map entry
 * and subscribes to each point's change event. Edits through SetPoint, or any other change to a
 * point, fire that event. PointChanged then copies every point back into the map's RPM and
 * AperturePercent arrays, so chart and map stay aligned by index. SetApertureMargin sets the top
 * of the aperture axis.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using TalmeLia.Models.Maps;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks.Dataflow;
using System.Timers;
using Color = Avalonia.Media.Color;

namespace TalmeLia.ViewModels;

public partial class PowervalveMapPlotViewModel : ObservableObject
{
    /// <summary>
    /// Map that point edits are written back to. It is null until SetMap receives a map.
    /// </summary>
    protected PowervalveMap SourceMap;

    /// <summary>
    /// Bound as the line series' values. The order matches the map's arrays, and PointChanged
    /// relies on that order.
    /// </summary>
    protected ObservableCollection<ObservablePoint> MapPoints { get; set; }
    public ObservableCollection<ISeries> Series { get; set; }
    public ObservableCollection<ICartesianAxis> XAxes { get; set; }
    public ObservableCollection<ICartesianAxis> YAxes { get; set; }

    /// <summary>
    /// Hex colour strings parsed into Skia paints when the series and axes are built.
    /// </summary>
    protected readonly string COLOR_VALUES = "#FFFFFF";
    protected readonly string COLOR_LABELS = "#bcbcbc";
    protected readonly string COLOR_LINES = "#4F4F4F";

    public PowervalveMapPlotViewModel()
    {
        MapPoints = new ObservableCollection<ObservablePoint>();

        Series = new ObservableCollection<ISeries>
        {
            new LineSeries<ObservablePoint>
            {
                // The chart reads its values from the same collection that SetMap fills, so
                // changes to MapPoints show up in the chart without rebuilding the series.
                Values = MapPoints,
                Fill = null,
                Stroke = new SolidColorPaint(SKColor.Parse(COLOR_VALUES), 4),
                GeometrySize = 0,
                GeometryFill = null,
                GeometryStroke = new SolidColorPaint(SKColor.Parse(COLOR_VALUES)),
                DataLabelsPadding = new LiveChartsCore.Drawing.Padding(0),
                DataPadding = new LiveChartsCore.Drawing.LvcPoint(0, 0),
                LineSmoothness = 0,
            }
        };

        XAxes = new ObservableCollection<ICartesianAxis>
        {
            new Axis
            {
                // The X axis uses fixed edit limits from App instead of scaling to the data.
                Name = l18n.Resources.RPM,

                LabelsAlignment = LiveChartsCore.Drawing.Align.Middle,

                LabelsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LABELS)),

                MinStep = 2000,

                NameTextSize = 10,

                TextSize = 10,

                SeparatorsPaint = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SKColor.Parse(COLOR_LINES)),

                MinLimit = App.POWERVALVEMAP_RPM_EDIT_MIN,
                MaxLimit = App.POWERVALVEMAP_RPM_EDIT_MAX,
            }
        };
        YAxes = new ObservableCollection<ICartesianAxis>
        {
            new Axis
            {
                Name = l18n.Resources.Aperture,

                LabelsAlignment = LiveChartsCore.Drawing.Align.Middle,

                LabelsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LABELS)),

                Labeler = (value) => {
                    // Values of 1000 or more get a k suffix. A whole number of thousands drops the
                    // decimal: 3000 gives "3k", while 2500 gives 2.5, which keeps one decimal and
                    // becomes "2.5k". Smaller values are rounded, so 42.6 gives "43".
                    if (Math.Abs(value) >= 1000) {
                        double thousands = value / 1000;
                        string format = Math.Abs(thousands % 1) < 1e-9 ? "0" : "0.#";
                        return thousands.ToString(format, CultureInfo.InvariantCulture) + "k";
                    } else {
                        return value.ToString("0", CultureInfo.InvariantCulture);
                    }
                },
                MinStep = 5,

                NameTextSize = 10,

                TextSize = 10,

                SeparatorsPaint = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SKColor.Parse(COLOR_LINES)),

                MinLimit = App.POWERVALVEMAP_APERTURE_EDIT_MIN,
                MaxLimit = 100,
            },
        };
    }

    /// <summary>
    /// Replaces the plotted map. Passing null leaves an empty chart.
    /// </summary>
    public void SetMap(PowervalveMap m)
    {
            SourceMap = m;

        // Old points are unsubscribed before the clear, so any later change to them no longer
        // writes into the newly assigned map.
        foreach (var p in MapPoints) {
            p.PropertyChanged -= PointChanged;
        }
        MapPoints.Clear();

        if (SourceMap != null) {
            // Assumes RPM and AperturePercent each hold at least PointsCount entries.
            for (int index = 0; index < SourceMap.PointsCount; index++)
            {
                ObservablePoint newPoint = new ObservablePoint(SourceMap.RPM[index], SourceMap.AperturePercent[index]);
                MapPoints.Add(newPoint);
                // The handler is attached after the point is added, so filling the collection does
                // not trigger write-backs.
                newPoint.PropertyChanged += PointChanged;
            }
        }
    }

    /// <summary>
    /// The index is one-based: index 1 updates MapPoints[0]. An index of 0, or one above the point
    /// count, throws.
    /// </summary>
    public void SetPoint(int index, uint rpm, int aperture) {
        int internalIndex = index - 1;
        if (internalIndex < 0 || internalIndex >= MapPoints.Count)
            throw new ArgumentOutOfRangeException("index");

        // X and Y are set separately, so the point's change event can run the write-back once for
        // each assignment.
        MapPoints[internalIndex].X = rpm;
        MapPoints[internalIndex].Y = aperture;
    }

    /// <summary>
    /// Runs only for points that SetMap subscribed, and those exist only while SourceMap is
    /// non-null. It rewrites the whole map from MapPoints, not just the changed point.
    /// </summary>
    private void PointChanged(object? sender, PropertyChangedEventArgs e)
    {

        int index = 0;
        foreach (var p in MapPoints) {
            // Values are cast back to the map's types, so fractional values are truncated: an
            // aperture of 42.9 is stored as 42.
            SourceMap.RPM[index] = (uint)p.X!.Value;
            SourceMap.AperturePercent[index] = (int)p.Y!.Value;
            index++;
        }
    }

    /// <summary>
    /// Leaves one step of headroom above the given aperture. With MinStep 5, an aperture of 80 sets
    /// the axis maximum to 85.
    /// </summary>
    public void SetApertureMargin(int aperture)
    {
        YAxes[0].MaxLimit = aperture + YAxes[0].MinStep;
    }
}
