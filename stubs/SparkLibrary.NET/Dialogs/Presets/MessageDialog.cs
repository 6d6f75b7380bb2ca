// Stands in for SparkLibrary.NET's MessageDialog preset: an icon, a message and one button per
// requested button type, built in code.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace SparkLibrary.NET.Dialogs.Presets;

public class MessageDialog : DialogControl
{
    // Names that mean the same are the same value.
    public enum DialogIcon
    {
        Information,
        Question, QUESTION = Question,
        Error,
        Warning, Warn = Warning, WARNING = Warning,
        Success,
        Exclamation,
        DownAndUp,
    }

    public enum DialogButtonType
    {
        OK, Ok = OK,
        YES, Yes = YES,
        NO, No = NO,
        CANCEL, Cancel = CANCEL,
    }

    public MessageDialog(DialogHostControl parent, string msg, DialogIcon icon = default, params DialogButtonType[] buttons)
        : this(parent, msg, icon, buttons, null)
    {
    }

    public MessageDialog(DialogHostControl parent, string msg, DialogIcon icon, DialogButtonType[] buttons,
                         Dictionary<DialogButtonType, string> buttonLabels = null) : base(parent)
    {
        if (buttons == null || buttons.Length == 0) buttons = [DialogButtonType.OK];

        (string glyph, Color color) = icon switch
        {
            DialogIcon.Question => ("?", Color.FromRgb(0x60, 0x7D, 0x8B)),
            DialogIcon.Error => ("X", Color.FromRgb(0xED, 0x1D, 0x24)),
            DialogIcon.Warning => ("!", Color.FromRgb(0xF2, 0xA0, 0x1B)),
            DialogIcon.Success => ("\u2713", Color.FromRgb(0x47, 0x8F, 0x53)),
            DialogIcon.Exclamation => ("!", Color.FromRgb(0xF2, 0xA0, 0x1B)),
            DialogIcon.DownAndUp => ("\u2195", Color.FromRgb(0x60, 0x7D, 0x8B)),
            _ => ("i", Color.FromRgb(0x21, 0x96, 0xF3)),
        };
        var iconView = new Border
        {
            Width = 48, Height = 48, CornerRadius = new CornerRadius(24),
            Background = new SolidColorBrush(color),
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = new TextBlock
            {
                Text = glyph, FontSize = 28, FontWeight = FontWeight.Bold, Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            },
        };
        var message = new TextBlock
        {
            Text = msg, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
            MaxWidth = 420, HorizontalAlignment = HorizontalAlignment.Center,
        };
        var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 20, HorizontalAlignment = HorizontalAlignment.Center };
        foreach (DialogButtonType type in buttons)
        {
            string label = buttonLabels != null && buttonLabels.TryGetValue(type, out string l) ? l : Label(type);
            var button = new Button { Content = label, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
            button.Click += (_, _) => Close(new DialogResult(Result(type)));
            buttonRow.Children.Add(button);
        }
        Content = new StackPanel
        {
            Spacing = 16, Margin = new Thickness(24), MinWidth = 260,
            Children = { iconView, message, buttonRow },
        };
    }

    private static string Label(DialogButtonType type) => type switch
    {
        DialogButtonType.YES => "YES",
        DialogButtonType.NO => "NO",
        DialogButtonType.CANCEL => "CANCEL",
        _ => "OK",
    };

    private static DialogResult.ResultType Result(DialogButtonType type) => type switch
    {
        DialogButtonType.YES => DialogResult.ResultType.YES,
        DialogButtonType.NO => DialogResult.ResultType.NO,
        DialogButtonType.CANCEL => DialogResult.ResultType.CANCEL,
        _ => DialogResult.ResultType.OK,
    };
}
