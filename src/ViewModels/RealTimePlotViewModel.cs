/*
 * Feeds a live chart of engine speed and timing: two line series share an X axis in seconds, with
 * RPM on the first Y axis and timing on the second, and a horizontal section marks a limiter RPM.
 * AddData appends one point to each series and moves the X axis lower bound so about the last ten
 * seconds stay in view. Methods that touch the point collections or the limiter section lock
 * Mutex; SetTimingRange does not. Clear empties both series and hides the limiter, so the next
 * sample restarts the clock at zero.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;

using SkiaSharp;

namespace TalmeLia.ViewModels;

public class RealTimePlotViewModel : ObservableObject
{
    /// <summary>
    /// Mutex is public, so code outside the class can lock the same object while it reads the
    /// series. Otherwise that code would race with updates.
    /// </summary>
    public object Mutex { get; } = new();


    /// <summary>
    /// Points are added in pairs with the same X, and Clear empties both collections together. So
    /// the two collections always have the same length.
    /// </summary>
    private readonly ObservableCollection<ObservablePoint> RpmValues;
    private readonly ObservableCollection<ObservablePoint> TimingValues;

    public readonly RectangularSection[] Sections;
    public readonly ObservableCollection<ISeries> Series;
    public readonly ObservableCollection<ICartesianAxis> XAxes;
    public readonly ObservableCollection<ICartesianAxis> YAxes;

    private DateTime   StartTime;
    /// <summary>
    /// Width of the visible X window, in seconds. AddData subtracts it from the newest X to get the
    /// axis minimum.
    /// </summary>
    private readonly int MAX_TIME_LIMIT = 10;
    private readonly string COLOR_RPM = "#75a2ea";
    private readonly string COLOR_TIMING = "#ecbe49";
    private readonly string COLOR_LIMITER = "#fc6565";
    private readonly string COLOR_LINES = "#4F4F4F";

    public RealTimePlotViewModel()
    {
        RpmValues = [];
        TimingValues = [];

        Series =
            [
                new LineSeries<ObservablePoint>
                {
                    // ScalesYAt is an index into YAxes: 0 is the RPM axis and 1 is the timing
                    // axis.
                    Values = RpmValues,
                    Fill = null,
                    Stroke = new SolidColorPaint(SKColor.Parse(COLOR_RPM), 4),
                    GeometrySize = 0,
                    GeometryFill = null,
                    GeometryStroke = new SolidColorPaint(SKColor.Parse(COLOR_RPM)),
                    DataLabelsPadding = new(0),
                    DataPadding = new(0, 0),
                    ScalesYAt = 0,
                    LineSmoothness = 0
                },
                new LineSeries<ObservablePoint>
                {
                    Values = TimingValues,
                    Fill = null,
                    Stroke = new SolidColorPaint(SKColor.Parse(COLOR_TIMING), 4),
                    GeometrySize = 0,
                    GeometryFill = null,
                    GeometryStroke = new SolidColorPaint(SKColor.Parse(COLOR_TIMING)),
                    DataLabelsPadding = new(0),
                    DataPadding = new(0, 0),
                    ScalesYAt = 1,
                    LineSmoothness = 0
                },
            ];

        // Yi and Yj are kept equal, so the section has zero height and draws as a horizontal line.
        // It starts hidden at 0 until SetLimiter gets a positive RPM.
        Sections = [
            new RectangularSection
            {
                Label = l18n.Resources.Limiter,
                LabelPaint = new SolidColorPaint(SKColor.Parse(COLOR_LIMITER)),
                IsVisible = false,
                Yi = 0,
                Yj = 0,
                Stroke = new SolidColorPaint() { Color = SKColor.Parse(COLOR_LIMITER), StrokeThickness = 2 }
            }
        ];

        XAxes = [
            new Axis
            {
                Padding = new(0)
            }
        ];

        YAxes = [
            new Axis
            {
                Name = l18n.Resources.RPM,
                Position = LiveChartsCore.Measure.AxisPosition.Start,
                LabelsAlignment = LiveChartsCore.Drawing.Align.Middle,
                LabelsPaint = new SolidColorPaint(SKColor.Parse(COLOR_RPM)),
                Labeler = new Func<double, string>((value) =>
                {
                    // For example, 500 gives "500", 2000 gives "2k", 2500 gives "2.5k", and 12345
                    // gives "12.3k". The 1e-9 tolerance treats a nearly whole float such as
                    // 2.0000000001 as whole.
                    if (Math.Abs(value) < 1000)
                    {
                        return value.ToString("0", CultureInfo.InvariantCulture);
                    }

                    var k = value / 1000;
                    var format = Math.Abs(k % 1) < 1e-9 ? "0" : "0.#";
                    return k.ToString(format, CultureInfo.InvariantCulture) + "k";

                }),
                Padding = new(5),
                MinStep = 2000,
                MinLimit = 0,
                MaxLimit = 18000,
                NameTextSize = 12,
                TextSize = 12,
                SeparatorsPaint = new SolidColorPaint(SKColor.Parse(COLOR_LINES))
            },
            new Axis
            {
                Name = l18n.Resources.Timing,
                Position = LiveChartsCore.Measure.AxisPosition.End,
                LabelsAlignment = LiveChartsCore.Drawing.Align.Start,
                LabelsPaint = new SolidColorPaint(SKColor.Parse(COLOR_TIMING)),
                Labeler = new Func<double, string>((value) => value.ToString() + "°"),
                Padding = new(5),
                MinStep = 2,
                MinLimit = 0,
                MaxLimit = 50,
                NameTextSize = 12,
                TextSize = 12
            },
            new Axis
            {
                IsVisible = false,
                Name = l18n.Resources.RevLimiter,
                Position = LiveChartsCore.Measure.AxisPosition.End,
                LabelsAlignment = LiveChartsCore.Drawing.Align.End,
                Padding = new (5),
                MinStep = 2,
                MinLimit = 0,
                MaxLimit = 50,
                NameTextSize = 12,
                TextSize = 12
            }
        ];

        // MinValue only marks the clock as unset. The first AddData overwrites it because the
        // collections are empty then.
        StartTime = DateTime.MinValue;
    }

    public void AddData(uint rpm, decimal timing)
    {
        // The clock restarts only when the chart is empty, so the first sample after construction
        // or Clear lands at X = 0 and later samples count seconds from it. The lock keeps a Clear
        // from coming between the check and the sample.
        lock (Mutex)
        {
            if (RpmValues.Count is 0)
            {
                StartTime = DateTime.Now;
            }

            // The timestamp comes from the wall clock. Calling the overload while holding Mutex
            // works because C# lock is reentrant for the same thread.
            AddData(rpm, timing, DateTime.Now - StartTime);
        }
    }

    public void AddData(uint rpm, decimal timing, TimeSpan time)
    {
        lock (Mutex)
        {
            RpmValues.Add(new ObservablePoint(time.TotalSeconds, rpm));
            TimingValues.Add(new ObservablePoint(time.TotalSeconds, (double)timing));

            // Max scans every stored point, because old points are never removed; the sliding
            // window comes only from the axis limit. For example, a newest X of 23.4 gives a
            // MinLimit of 13.4. At 3 s the MinLimit is −7, so the axis starts below zero until ten
            // seconds have passed.
            var max = RpmValues.Max(v => v.X);
            XAxes[0].MinLimit = max - MAX_TIME_LIMIT;
        }
    }

    public void SetLimiter(uint rpm)
    {
        lock (Mutex)
        {
            var limiter = Sections[0];

            // Zero hides the line but leaves the old Yi and Yj in place. A positive value moves
            // both edges to the new RPM.
            if (rpm > 0)
            {
                limiter.Yi = rpm;
                limiter.Yj = rpm;
                limiter.IsVisible = true;
            }
            else
            {
                limiter.IsVisible = false;
            }
        }
    }

    public void SetTimingRange(decimal max)
    {
        // Sets only the upper bound of the timing axis. For example, 35 gives a range of 0 to 35
        // degrees.
        YAxes[1].MaxLimit = (double)max;
    }

    public void Clear()
    {
        lock (Mutex)
        {
            RpmValues.Clear();
            TimingValues.Clear();

            // The limiter stays hidden after Clear until SetLimiter is called again with a
            // positive RPM.
            Sections[0].IsVisible = false;
        }
    }
}
