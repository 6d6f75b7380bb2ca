using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using TalmeLia.Properties;
using System;

namespace TalmeLia.Views.Maps.Timing;

public partial class TimingMapEditorView : BaseView
{
    public static readonly string PARAM_KEY_MAPID = "MapId";
    public static readonly string PARAM_KEY_MAPSOURCE = "MapSource";

    private TimingMapEditorControl CurrentEditor;

    public TimingMapEditorView() : this(new Dictionary<string, object>())
    {
    }

    public TimingMapEditorView(Dictionary<string, object> parameters) : base(parameters)
    {
        InitializeComponent();

        EditorOnline.SetHostView(this);
        EditorOffline.SetHostView(this);
    }

    public override void OnEntered()
    {
        base.OnEntered();

        // Disabled while this view is shown and set back to Auto only when an exit is allowed, so
        // a refused exit leaves it disabled.
        AppState.MainView.MainScroller.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled;

        var isConnected = AppState.ConnectedDevice != null;

        var supportsOfflineEditors =  App.SupportsOfflineEditors();

        if (!isConnected && !supportsOfflineEditors)
        {
            GoBack();

            return;
        }

        TabOnline.IsVisible = isConnected;
        TabOffline.IsVisible = supportsOfflineEditors;

        if (isConnected) {
            LayoutTabs.SelectedIndex = 0;
        }

        if (supportsOfflineEditors)
        {
            // Overrides the choice above: with both sources available the online tab (index 0) is
            // selected, and with only local maps the offline tab (index 1) is.
            LayoutTabs.SelectedIndex = isConnected ? 0 : 1;
        }

        // Runs only when exactly one of the two sources is available.
        if ((isConnected ^ supportsOfflineEditors)) {
            ((LayoutTabs.Items[0] as TabItem)!).IsVisible = false;
            ((LayoutTabs.Items[1] as TabItem)!).IsVisible = false;
            // The tab strip shrinks in the same layout pass that re-measures this page for the
            // disabled outer scroller, and would keep its old height, pushing the editor's last
            // rows below the window; measuring the tabs afresh gives the strip its new height.
            Avalonia.Layout.LayoutHelper.InvalidateSelfAndChildrenMeasure(LayoutTabs);
        }

        try
        {
            // Clears change flags on both editors so edits from an earlier visit do not trigger
            // the unsaved-changes warning.
            EditorOnline.ResetChanged();
            EditorOffline.ResetChanged();
            
            // default to the local editor
            var mapSource = "LOCAL";
            if (Parameters.ContainsKey(PARAM_KEY_MAPSOURCE))
            {
                mapSource = (string)Parameters[PARAM_KEY_MAPSOURCE];
            }

            uint mapId;
            if (mapSource == "DEVICE")
            {
                mapId = 1;
                if (Parameters.ContainsKey(PARAM_KEY_MAPID))
                {
                    // The parameter must hold a boxed uint; unboxing any other numeric type throws
                    // InvalidCastException.
                    mapId = (uint)Parameters[PARAM_KEY_MAPID];
                }

                CurrentEditor = EditorOnline;
            }
            else
            {
                mapId = 0;
                if (Parameters.ContainsKey(PARAM_KEY_MAPID))
                {
                    mapId = (uint)Parameters[PARAM_KEY_MAPID];
                }
                else
                {
                    // Without an explicit id, the last opened local map is reopened.
                    mapId = (uint)Settings.Default.LastOpenedLocalTimingMapId;
                }


                CurrentEditor = EditorOffline;
            }

            CurrentEditor.OpenMap(mapId);
        }
        catch (ArgumentException)
        {
            // do nothing
        }
    }

    /// <summary>
    ///     Warn the user about unsaved changes if we have some.
    /// </summary>
    /// <returns>true if the view may not be left</returns>
    public override async Task<bool> OnExiting()
    {
        // If the base view refuses the exit, the unsaved-changes prompt is skipped.
        if (await base.OnExiting())
        {
            return true;
        }

        // if we may exit, warn the user about unsaved changes first
        if (await CurrentEditor.HandleChanged())
        {
            return true;
        }

        AppState.MainView.MainScroller.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
        
        return false;
    }
    

    public override string GetDisplayName()
    {
        return l18n.Resources.EditTimingMap;
    }
}
