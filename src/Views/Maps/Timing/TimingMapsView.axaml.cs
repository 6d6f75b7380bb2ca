namespace TalmeLia.Views.Maps.Timing;

/// <summary>
/// Screen for the timing maps on the unit and the static timing. Only its title so far; the settings come later.
/// </summary>
public partial class TimingMapsView : BaseView
{
    public TimingMapsView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.TimingMaps;
    }
}
