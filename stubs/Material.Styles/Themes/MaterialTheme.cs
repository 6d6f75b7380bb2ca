// Stands in for Material.Styles' MaterialTheme: Avalonia's Fluent theme, dark when BaseTheme is Dark.
using Avalonia;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace Material.Styles.Themes;

public enum BaseThemeMode { Inherit, Light, Dark }

public enum PrimaryColor { Grey }

public class MaterialTheme : Avalonia.Styling.Styles
{
    private BaseThemeMode baseTheme;

    public MaterialTheme()
    {
        Add(new FluentTheme());
    }

    public BaseThemeMode BaseTheme
    {
        get => baseTheme;
        set
        {
            baseTheme = value;
            if (Application.Current != null)
                Application.Current.RequestedThemeVariant = value switch
                {
                    BaseThemeMode.Dark => ThemeVariant.Dark,
                    BaseThemeMode.Light => ThemeVariant.Light,
                    _ => ThemeVariant.Default,
                };
        }
    }

    /// <summary>Kept only: the Fluent accent colour is left as it is.</summary>
    public PrimaryColor PrimaryColor { get; set; }
}
