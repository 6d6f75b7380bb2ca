/*
 * Shows one map's quick actions (activate, deactivate or edit) and closes with an OK result
 * carrying the chosen MapQuickAction. The constructor looks up the connected device's current map
 * id for the given map type and shows either the activate or the deactivate button, never both.
 * With no connected device, the dialog closes at once.
 */
using Avalonia.Interactivity;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs.Maps;

public partial class MapQuickActionsDialog : DialogControl
{
    public enum MapQuickAction
    {
        ACTIVATE_MAP,
        DEACTIVATE_MAP,
        EDIT_MAP
    }

    private uint MapId;

    /// <summary>
    /// Delegates with no parent, the timing map type and map id 0.
    /// </summary>
    public MapQuickActionsDialog() : this(null, MapType.MAP_TIMING, 0)
    {

    }

    public MapQuickActionsDialog(DialogHostControl? parent, MapType mapType, uint mapId) : base(parent)
    {
        InitializeComponent();

        MapId = mapId;

        SparkDevice? sparkDevice = AppState.ConnectedDevice;
        if (sparkDevice == null)
        {
            Close();
            return;
        }

        uint currentMapId = sparkDevice.State.CurrentMapIds[mapType];

        TextMapId.Text = string.Format(l18n.Resources.MapId, MapId.ToString()).ToUpper();
        // If the device's current timing map is 2 and MapId is 2, only Deactivate is visible; for
        // MapId 3, only Activate is.
        ButtonActivate.IsVisible = currentMapId != MapId;
        ButtonDeactivate.IsVisible = currentMapId == MapId;
    }

    /// <summary>
    /// This handler serves both the activate and deactivate buttons, told apart by sender; any
    /// other sender leaves the dialog open.
    /// </summary>
    private void ButtonActivate_Click(object? sender, RoutedEventArgs e)
    {
        if (sender == ButtonActivate)
        {
            Close(new DialogResult(DialogResult.ResultType.OK, MapQuickAction.ACTIVATE_MAP));
        }    
        else if(sender == ButtonDeactivate)
        {
            Close(new DialogResult(DialogResult.ResultType.OK, MapQuickAction.DEACTIVATE_MAP));
        }
    }

    private void ButtonEdit_Click(object? sender, RoutedEventArgs e)
    {
        Close(new DialogResult(DialogResult.ResultType.OK, MapQuickAction.EDIT_MAP));
    }
}
