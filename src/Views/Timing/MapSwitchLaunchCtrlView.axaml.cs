namespace TalmeLia.Views.Timing;

/// <summary>
/// Screen for the handlebar map switch and the launch control. Only its title so far; the settings come later.
/// </summary>
public partial class MapSwitchLaunchCtrlView : BaseView
{
    public MapSwitchLaunchCtrlView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.MapSwitchAndLaunchControl;
    }
}
