using Avalonia.Controls;

namespace TalmeLia.Views;

/// <summary>
/// The desktop window; it only hosts the MainView.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
