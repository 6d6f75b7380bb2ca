/*
 * Sets the localized resource culture, then builds the root view for whichever Avalonia lifetime
 * is running. The desktop lifetime gets a MainWindow with a new MainViewModel, shuts down when
 * that window closes, and calls Desktop_ShutdownRequested on shutdown. The activity lifetime gets
 * a factory that reuses one cached MainView. The single-view lifetime gets a fresh MainView with
 * its own MainViewModel.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using TalmeLia.ViewModels;
using TalmeLia.Views;
using TalmeLia.Data;
using TalmeLia.Models;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Controls;
using LiteDB;
using TalmeLia.l18n;
using Avalonia.Threading;
using Avalonia.Controls.Platform;
using System.Text.Json;
using System.Net.Http.Json;
using System.Net.Http;
using Avalonia.Styling;
using SkiaSharp;
using static TalmeLia.Defines;
using System.Collections.Concurrent;
using Avalonia.Controls.Primitives;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace TalmeLia;

public partial class App
{
    public override void OnFrameworkInitializationCompleted()
    {
        // Fixed to en-US before any view exists, so resource lookups use that culture whatever the
        // system setting is.
        l18n.Resources.Culture = new CultureInfo("en-US");

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop) {

            desktop.MainWindow = new MainWindow { DataContext = new MainViewModel() };

            // We set the shutdown behavior here.
            desktop.ShutdownMode = Avalonia.Controls.ShutdownMode.OnMainWindowClose;

            desktop.ShutdownRequested += Desktop_ShutdownRequested;

        } else if (ApplicationLifetime is IActivityApplicationLifetime lifetimeActivity) {
            
            // The ??= stores the first MainView in the static _mainView, so every later call of
            // this factory returns that same instance instead of building a new one.
            lifetimeActivity.MainViewFactory = () => {
                return _mainView ??= new ();
            };
            
        } else if (ApplicationLifetime is ISingleViewApplicationLifetime single) {

            single.MainView = new MainView
            {
                DataContext = new MainViewModel(),
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
