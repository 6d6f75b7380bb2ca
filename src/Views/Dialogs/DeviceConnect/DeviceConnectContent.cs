/*
 * Base for carousel views in the connect dialog: OnEntered stores the hosting dialog, and OnExited
 * is called on the current view when the dialog closes.
 */
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs.DeviceConnect;

public abstract class DeviceConnectContent : DialogHostControl
{
    protected DeviceConnectBase BaseContainer;
    
    protected DeviceConnectContent()
    {
    }

    public virtual void OnEntered(DeviceConnectBase parent)
    {
        BaseContainer = parent;
    }
    
    public virtual void OnExited()
    {
    }
}
