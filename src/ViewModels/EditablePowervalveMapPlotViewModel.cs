/*
 * Extends the tooltip plot model so the map's line points react to pointer presses. The
 * constructor takes the single line series built by the base classes and attaches a pointer-down
 * handler. The handler maps the pressed chart point back to the matching entry in MapPoints.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DialogHostAvalonia;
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
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks.Dataflow;
using System.Timers;
using Color = Avalonia.Media.Color;

namespace TalmeLia.ViewModels;

public partial class EditablePowervalveMapPlotViewModel : TooltipPowervalveMapPlotViewModel
{
    
    public EditablePowervalveMapPlotViewModel() : base()
    {
        // Series[0] is the only series the base constructor creates, and its Values collection is
        // MapPoints.
        var lines = (LineSeries<ObservablePoint>)Series[0];

        // The handler is attached once per instance, after both base constructors have set up the
        // series.
        lines.ChartPointPointerDown += Lines_ChartPointPointerDown;
    }

    void Lines_ChartPointPointerDown(IChartView chart, ChartPoint<ObservablePoint, CircleGeometry, LabelGeometry> point)
    {
        // point.Index is the point's position in the series values, which are MapPoints, so the
        // same index selects the backing point.
        var p = MapPoints[point.Index];
    }
}
