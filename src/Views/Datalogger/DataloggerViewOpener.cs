/*
 * Redirects on entry instead of showing content itself: on desktop it navigates to the datalogger
 * viewer, on other platforms to the datalogger configuration view.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Material.Icons.Avalonia;
using TalmeLia.Models;
using TalmeLia.ViewModels;

namespace TalmeLia.Views.Datalogger
{
    public class DataloggerViewOpener : BaseView
    {
        public DataloggerViewOpener()
        {
        }

        public override void OnEntered()
        {
            // The base entry logic runs before navigating away.
            base.OnEntered();

            if (Utils.IsRunningOnDesktop())
            {
                Navigate(new DataloggerViewerView(), true);
            }
            else
            {
                Navigate(new DataloggerConfigurationView(), true);
            }
        }

        public override string? GetDisplayName()
        {
            // Null means this redirecting view supplies no display name.
            return null;
        }

    }
}
