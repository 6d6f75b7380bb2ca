// Stands in for Material.Styles' MaterialTheme: Avalonia's Fluent theme, dark when BaseTheme is Dark,
// with the three Fluent defaults that the program's fixed layouts do not expect: text is not cut at
// its box (a view title overhangs its 24 px app bar row), a scroll bar's track is clear (Fluent
// fills it with the program's black ScrollBarBackground, over the right edge of the content), and a
// number field is compact, its up and down buttons in one narrow column (Fluent sets two 34 px
// buttons side by side, which leave a fixed-width field no room for its value).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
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
        Add(new Style(x => x.OfType<TextBlock>()) { Setters = { new Setter(Visual.ClipToBoundsProperty, false) } });
        Add(new Style(x => x.OfType<ScrollBar>()) { Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) } });
        // Fluent sets the spinner's buttons in its template, which outranks a plain style; a style with a
        // pseudo-class in its selector (:left, which the program never sets) outranks the template.
        Add(new Style(x => x.OfType<ButtonSpinner>().Not(y => y.Class(":left")).Template().OfType<StackPanel>()) { Setters = { new Setter(StackPanel.OrientationProperty, Orientation.Vertical) } });
        Add(new Style(x => x.OfType<ButtonSpinner>().Not(y => y.Class(":left")).Template().OfType<RepeatButton>())
        {
            Setters = { new Setter(Layoutable.MinWidthProperty, 0d), new Setter(Layoutable.WidthProperty, 22d), new Setter(Layoutable.HeightProperty, 19d) }
        });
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
