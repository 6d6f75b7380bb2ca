/*
 * Shows the app's version string in a dialog, read once when the dialog is built, and closes the
 * dialog when its close button is clicked.
 */
using Avalonia.Interactivity;
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs
{
    /// <summary>
    /// The app name and version.
    /// </summary>
    public partial class AboutDialog : DialogControl
    {
        public AboutDialog() : this(null)
        {
        }

        public AboutDialog(DialogHostControl parent) : base(parent)
        {
            InitializeComponent();

            // When App.PLATFORM_SPECIFICS is not yet assigned, the null-conditional call yields
            // null and the text reads just "v".
            TextVersion.Text = "v" + App.PLATFORM_SPECIFICS?.GetAppVersionString();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
