using Avalonia;
using Avalonia.Controls;

namespace TalmeLia.Views.Controls;

/// <summary>
/// The title above a section of a screen.
/// </summary>
public partial class SectionTitleControl : UserControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<SectionTitleControl, string>(nameof(Title));

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public SectionTitleControl()
    {
        InitializeComponent();
    }
}
