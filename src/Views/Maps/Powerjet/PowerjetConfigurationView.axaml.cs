namespace TalmeLia.Views.Maps.Powerjet;

/// <summary>
/// Screen for the power jet. Only its title so far; the settings come later.
/// </summary>
public partial class PowerjetConfigurationView : BaseView
{
    public PowerjetConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.PowerJet;
    }
}
