/*
 * Hosts two powervalve map editors, one for a connected device and one for offline maps, and
 * decides which to use each time the view is entered. On entry it goes back if neither editor can
 * be used, shows the tabs that match the capabilities, and then reads the map source and id from
 * the navigation parameters. It opens that map in the matching editor and keeps that editor as the
 * current one. On exit it lets that editor handle unsaved changes before restoring the main
 * scroller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using TalmeLia.l18n;

namespace TalmeLia.Views.Maps.Powervalve
{
    public partial class PowervalveMapEditorView : BaseView
    {
        /// <summary>
        /// Parameter keys read in OnEntered; MapSource is expected to be "DEVICE" or "LOCAL", and
        /// is treated as "LOCAL" when absent.
        /// </summary>
        public static readonly string PARAM_KEY_MAPID = "MapId";
        public static readonly string PARAM_KEY_MAPSOURCE = "MapSource";

        /// <summary>
        /// Null until a map is opened; any other MapSource value opens nothing, so OnExiting has no
        /// editor to check.
        /// </summary>
        PowervalveMapEditorControl CurrentEditor;

        public PowervalveMapEditorView() : this(new Dictionary<string, object>()) { }

        public PowervalveMapEditorView(Dictionary<string, object> parameters) : base(parameters)
        {
            InitializeComponent();
            // Both editors get this view as their host before any map is opened in them.
            EditorOnline.SetHostView(this);
            EditorOffline.SetHostView(this);
        }

        public override void OnEntered()
        {
            base.OnEntered();
            AppState.MainView.MainScroller.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled;

            bool hasDevice = AppState.ConnectedDevice != null;
            bool supportsOfflineEditors = App.SupportsOfflineEditors();

            //if there's no device connected then don't even show the editor page
            if (!hasDevice && !supportsOfflineEditors)
            {
                this.GoBack();
                return;
            }

            // hide tabs depending on capabilities
            TabOnline.IsVisible = hasDevice;
            TabOffline.IsVisible = supportsOfflineEditors;

            // select the default tab
            if (hasDevice) LayoutTabs.SelectedIndex = 0;
            // Trace: with a device and offline support, index 0 is selected; with offline support
            // only, index 1.
            if (supportsOfflineEditors) LayoutTabs.SelectedIndex = hasDevice ? 0 : 1;
            // if it's only one tab, then hide it
            if (hasDevice ^ supportsOfflineEditors)
            {
                (LayoutTabs.Items[0] as TabItem).IsVisible = false;
                (LayoutTabs.Items[1] as TabItem).IsVisible = false;
            }

            //read which map Id the system wants us to open
            try
            {
                EditorOnline.ResetChanged();
                EditorOffline.ResetChanged();
                string mapSource = "LOCAL";
                if (Parameters.ContainsKey(PARAM_KEY_MAPSOURCE))
                {
                    mapSource = (string)Parameters[PARAM_KEY_MAPSOURCE];
                }

                if (mapSource == "DEVICE")
                {
                    // Device maps default to id 1 when no id is passed.
                    uint mapId = 1;
                    if (Parameters.ContainsKey(PARAM_KEY_MAPID))
                    {
                        mapId = (uint)Parameters[PARAM_KEY_MAPID];
                    }
                    EditorOnline.OpenMap(mapId);
                    CurrentEditor = EditorOnline;
                }
                else if (mapSource == "LOCAL")
                {
                    long mapId = 0;
                    if (Parameters.ContainsKey(PARAM_KEY_MAPID))
                    {
                        mapId = (uint)Parameters[PARAM_KEY_MAPID];
                    }
                    else
                    {
                        // Without an id, the last local map id stored in settings is reopened.
                        mapId = Properties.Settings.Default.LastOpenedLocalPowervalveMapId;
                    }

                    EditorOffline.OpenMap((uint)mapId);
                    CurrentEditor = EditorOffline;
                }

            }
            catch (ArgumentException)
            {
            }
        }

        public override async Task<bool> OnExiting()
        {

            // A true result keeps the view open, so a veto from the base view wins before the
            // editor is asked.
            if (await base.OnExiting()) return true;

            // The editor returns true to stay, for example while its changes are still unresolved.
            if (CurrentEditor != null && await CurrentEditor.HandleChanged()) return true;

            // Reached only when leaving goes ahead; undoes the Disabled setting applied in
            // OnEntered.
            AppState.MainView.MainScroller.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            return false;
        }

        public override string GetDisplayName()
        {
            return l18n.Resources.EditPowervalveMap;
        }
    }
}
