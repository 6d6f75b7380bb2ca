/*
 * Adds a hover tooltip to the power valve plot and makes its points visible as markers. The
 * constructor changes the line series created by the base constructor. It empties the X tooltip
 * label and puts both RPM and aperture into the Y label, reading them from MapPoints at the
 * hovered index.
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

public partial class TooltipPowervalveMapPlotViewModel : PowervalveMapPlotViewModel
{

    public TooltipPowervalveMapPlotViewModel() : base()
    {
        LineSeries<ObservablePoint> lines = (LineSeries<ObservablePoint>)Series[0];

        // The base class draws the line with marker size 0, and size 12 shows a marker at each map
        // point.
        lines.GeometrySize = 12;
        // An empty X label leaves the combined Y label as the only tooltip text.
        lines.XToolTipLabelFormatter = (ChartPoint<ObservablePoint, CircleGeometry, LabelGeometry> point) =>
        {
            return string.Empty;
        };
        lines.YToolTipLabelFormatter = (ChartPoint<ObservablePoint, CircleGeometry, LabelGeometry> point) =>
        {
            // For a point at 8000 RPM and 42.5 aperture this gives "8000 RPM, " followed by 42.5
            // in App.FLOAT_FORMAT_1's one-decimal format and a % sign.
            return MapPoints[point.Index].X.ToString() + " RPM, " + ((decimal)MapPoints[point.Index].Y!).ToString("F1", App.FLOAT_FORMAT_1) +"%";
        };

    }
}
