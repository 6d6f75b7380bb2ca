namespace TalmeLia.Views;

/// <summary>
/// Screen for the engine and ignition configuration. Only its title so far; the settings come later.
/// </summary>
public partial class ConfigurationView : BaseView
{
    public ConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName()
    {
        return l18n.Resources.Configuration;
    }
}
