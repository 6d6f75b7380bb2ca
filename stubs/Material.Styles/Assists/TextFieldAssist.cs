// Stands in for Material.Styles' TextFieldAssist: Label becomes the TextBox's placeholder text
// (floating when UseFloatingWatermark is set); Hints is kept only.
using Avalonia;
using Avalonia.Controls;

namespace Material.Styles.Assists;

public static class TextFieldAssist
{
    public static readonly AttachedProperty<string> LabelProperty =
        AvaloniaProperty.RegisterAttached<Control, string>("Label", typeof(TextFieldAssist));

    public static readonly AttachedProperty<string> HintsProperty =
        AvaloniaProperty.RegisterAttached<Control, string>("Hints", typeof(TextFieldAssist));

    static TextFieldAssist()
    {
        LabelProperty.Changed.AddClassHandler<TextBox>((box, e) => box.PlaceholderText = e.NewValue as string);
    }

    public static string GetLabel(Control element) => element.GetValue(LabelProperty);
    public static void SetLabel(Control element, string value) => element.SetValue(LabelProperty, value);

    public static string GetHints(Control element) => element.GetValue(HintsProperty);
    public static void SetHints(Control element, string value) => element.SetValue(HintsProperty, value);
}
