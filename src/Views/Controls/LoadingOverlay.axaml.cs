/*
 * Code-behind for a loading overlay with a message and a progress indicator, which switches
 * between indeterminate and percentage modes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TalmeLia.Views.Controls;

public partial class LoadingOverlay : UserControl
{
    public LoadingOverlay()
    {
        InitializeComponent();
        // Starts indeterminate so activity shows before any percentage arrives.
        Reset();
    }

    internal void Reset()
    {
        Progress.IsIndeterminate = true;
        Progress.ShowProgressText = false;
        Progress.Value = 0;
    }

    internal void SetMessage(string message)
    {
        TextMessage.Text = message;
        // Null or empty messages hide the text block entirely.
        TextMessage.IsVisible = !string.IsNullOrEmpty(message);
    }

    internal void SetProgress(double percent)
    {
        Progress.IsIndeterminate = false;
        Progress.Value = percent;
        Progress.ShowProgressText = true;
    }
}
