/*
 * Holds the application's shared configuration: capability checks, folder and web locations,
 * update-check intervals, accent colors, edit ranges and steps for the editors, configuration
 * presets and analytics event names. Initialize creates the temp folder before the XAML is loaded.
 * A few statics are shared mutable state: LOCAL_DB and ENGINE_VIEWMODEL are created during static
 * initialization, PLATFORM_SPECIFICS has to be assigned before use, and IsDemoModeEnabled changes
 * what GetAvailableInterfaces returns.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using System;
using Avalonia.Markup.Xaml;
using TalmeLia.ViewModels;
using TalmeLia.Views;
using System.IO;
using System.Net.Http;
using System.Drawing;
using TalmeLia.Models;
using System.Collections.Generic;
using System.Globalization;
using TalmeLia.Data;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using Avalonia.Threading;
using System.Collections.Concurrent;
using static TalmeLia.Defines;
using System.Net.Http.Json;
using System.Text.Json;

namespace TalmeLia;

public partial class App : Application
{
    public const string DEGREE_CELSIUS = "°C";

    public override void Initialize()
    {
        // CreateDirectory does nothing if the folder already exists. Reading TEMP_FOLDER here also
        // forces App's static fields to initialize, so LOCAL_DB and ENGINE_VIEWMODEL are built by
        // this point at the latest.
        Directory.CreateDirectory(TEMP_FOLDER);
        AvaloniaXamlLoader.Load(this);
    }
    
    /// <summary>
    /// Static, so the activity lifetime's view factory can cache one MainView across calls.
    /// </summary>
    static MainView? _mainView;

    /// <summary>
    /// Subscribed only in the desktop lifetime, so AppState.OnExiting is reached through here only
    /// on desktop.
    /// </summary>
    private void Desktop_ShutdownRequested(object? sender, Avalonia.Controls.ApplicationLifetimes.ShutdownRequestedEventArgs e)
    {
        AppState.OnExiting();
    }

    /// <summary>
    /// Returns true on every platform, and so does SupportsDeviceSelfTest below.
    /// </summary>
    public static bool SupportsOfflineEditors()
    {
        return true;
    }

    public static bool SupportsDeviceSelfTest()
    {
        return true;
    }

    /// <summary>
    /// Builds the list in a fixed order: SIMULATED first when demo mode is on, then USB on desktop,
    /// then BLUETOOTH_LE on mobile. For example, demo mode on a desktop gives [SIMULATED, USB]. If
    /// none of the checks holds, the list is empty.
    /// </summary>
    public static List<InterfaceType> GetAvailableInterfaces()
    {
        var interfaces = new List<InterfaceType>();

        if (App.IsDemoModeEnabled) {
            interfaces.Add(InterfaceType.SIMULATED);
        }

        if (Utils.IsRunningOnDesktop()) {
            interfaces.Add(InterfaceType.USB);
        } 
        
        if (Utils.IsRunningOnMobile()) {
            interfaces.Add(InterfaceType.BLUETOOTH_LE);
        }

        return interfaces;
    }

    /// <summary>
    /// Recovery is allowed on desktop only and does not depend on demo mode.
    /// </summary>
    public static bool CanPerformRecover()
    {     
        return Utils.IsRunningOnDesktop();
    }

    /*********/
    /* FILES */
    /*********/

    public static readonly string TALMELIA_WEB_URL = "https://ignition-vendor.example";
    
    /// <summary>
    /// Static initializers run in declaration order, so TALMELIA_WEB_URL must stay above this line.
    /// Otherwise it is still null here and the result is just "/downloads".
    /// </summary>
    public static readonly string TALMELIA_WEB_DOWNLOADS_URL = $"{TALMELIA_WEB_URL}/downloads";

    public static readonly string TALMELIA_LICENSE_HELP_URL = $"mailto:info@ignition-vendor.example";

    public static readonly string TALMELIA_UNLOCKPIN_HELP_URL = $"mailto:info@ignition-vendor.example";

    /// <summary>
    /// A TalmeLia subfolder of the OS temp path; Initialize creates it at startup.
    /// </summary>
    public static readonly string TEMP_FOLDER = Path.Combine(Path.GetTempPath(), "TalmeLia");
    
    public static readonly string APP_UID = "com.example.ignitionapp";

    /// <summary>
    /// A TalmeLia subfolder of the user's application-data folder; nothing in this class creates
    /// it.
    /// </summary>
    public static readonly string APPLICATION_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalmeLia");

    /// <summary>
    /// Minimum gaps between update checks: one day for the app and three days for firmware below.
    /// </summary>
    public static readonly TimeSpan APP_UPDCHECK_MIN_INTERVAL = TimeSpan.FromDays(1);

    public static readonly TimeSpan FW_UPDCHECK_MIN_INTERVAL = TimeSpan.FromDays(3);

    /******************/
    /* UI RESOURCES */
    /******************/

    public static readonly Color DEFAULT_ACCENT_COLOR = Color.FromArgb(234, 234, 234);

    /// <summary>
    /// FromArgb with three arguments gives alpha 255, so all four accent colors are fully opaque.
    /// </summary>
    public static readonly Color SUCCESS_ACCENT_COLOR = Color.FromArgb(67, 181, 76);
        
    public static readonly Color WARNING_ACCENT_COLOR = Color.FromArgb(232, 189, 88);
        
    public static readonly Color ERROR_ACCENT_COLOR = Color.FromArgb(193, 71, 71);

    /*******/
    /* APP */
    /*******/

    public static BaseSparkDb LOCAL_DB = new ();

    /// <summary>
    /// Like LOCAL_DB above, this is created once during static initialization, and that single
    /// instance is shared by everything that reads the field.
    /// </summary>
    public static RealTimePlotViewModel ENGINE_VIEWMODEL = new ();

    /// <summary>
    /// Captured when App's static fields initialize, not at process start, and fixed for the rest
    /// of the session, as is APP_SESSION_ID below.
    /// </summary>
    public static readonly DateTime APP_LAUNCH_TIME = DateTime.Now;

    public static readonly string APP_SESSION_ID = Guid.NewGuid().ToString();

    /// <summary>
    /// Declared null with null! to silence nullability checks, so it must be assigned before
    /// anything reads it.
    /// </summary>
    public static IPlatformSpecifics PLATFORM_SPECIFICS = null!;

    /// <summary>
    /// A new NumberFormatInfo starts from invariant settings, so only the digit count changes here:
    /// 1234.5 formatted with "N" gives "1,235".
    /// </summary>
    public static readonly NumberFormatInfo INT_FORMAT = new()
    {
        NumberDecimalDigits = 0,
    };

    /// <summary>
    /// Formats with a '.' separator and one digit, e.g. 3.14159 with "F" gives "3.1";
    /// FLOAT_FORMAT_2 gives "3.14".
    /// </summary>
    public static readonly NumberFormatInfo FLOAT_FORMAT_1 = new()
    {
        NumberDecimalSeparator = ".",
        NumberDecimalDigits = 1
    };

    public static readonly NumberFormatInfo FLOAT_FORMAT_2 = new()
    {
        NumberDecimalSeparator = ".",
        NumberDecimalDigits = 2,
    };

    /******************/
    /* UI - VALIDATOR */
    /******************/

    public static readonly uint RPM_LIMIT_MIN = 0;
    
    /// <summary>
    /// The validator's RPM range, 0 to 18000, matches the upper bound of every RPM edit range
    /// below.
    /// </summary>
    public static readonly uint RPM_LIMIT_MAX = 18000;

    public static readonly decimal TIMING_LIMIT_MIN = 0.0m;
    
    /// <summary>
    /// The validator accepts timing from 0, while the timing-map editor below starts at 1.0.
    /// </summary>
    public static readonly decimal TIMING_LIMIT_MAX = 50.0m;

    /*****************/
    /* UI - SETTINGS */
    /*****************/

    public static readonly uint PICKUPSENSORTHRESHOLD_EDIT_MIN = 1;

    public static readonly uint PICKUPSENSORTHRESHOLD_EDIT_STEP = 1;

    /// <summary>
    /// The pickup threshold can take the 15 whole values from 1 to 15.
    /// </summary>
    public static readonly uint PICKUPSENSORTHRESHOLD_EDIT_MAX = 15;

    /********************/
    /* UI - TIMING MAPS */
    /********************/

    public static readonly uint TIMINGMAP_DEFAULT_POINTS = 30;

    /// <summary>
    /// From 500 to 18000 in steps of 100, this allows 176 RPM values.
    /// </summary>
    public static readonly uint TIMINGMAP_RPM_EDIT_MIN = 500;

    public static readonly uint TIMINGMAP_RPM_EDIT_STEP = 100;

    public static readonly uint TIMINGMAP_RPM_EDIT_MAX = 18000;
    
    public static readonly decimal TIMINGMAP_TIMING_EDIT_MIN = 1.0m;

    /// <summary>
    /// From 1.0 to 50.0 in steps of 0.1, this allows 491 timing values.
    /// </summary>
    public static readonly decimal TIMINGMAP_TIMING_EDIT_STEP = 0.1m;

    public static readonly decimal TIMINGMAP_TIMING_EDIT_MAX = 50.0m;

    /***************/
    /* SPARK POWER */
    /***************/

    public static readonly int SIGNPERTURN_EDIT_MIN = 1;

    public static readonly int SIGNPERTURN_EDIT_STEP = 1;

    /// <summary>
    /// Signals per turn can be 1, 2, 3 or 4.
    /// </summary>
    public static readonly int SIGNPERTURN_EDIT_MAX = 4;

    public static readonly int PULSEWIDTH_EDIT_MIN = 0;

    public static readonly int PULSEWIDTH_EDIT_STEP = 100;

    /// <summary>
    /// From 0 to 2500 in steps of 100, this allows 26 pulse-width values.
    /// </summary>
    public static readonly int PULSEWIDTH_EDIT_MAX = 2500;

    /***********/
    /* POWER */
    /*********/

    public static readonly uint POWERVALVEMAP_RPM_EDIT_MIN = 0;

    public static readonly uint POWERVALVEMAP_RPM_EDIT_STEP = 100;

    /// <summary>
    /// The power-valve RPM range runs from 0 to 18000 in steps of 100.
    /// </summary>
    public static readonly uint POWERVALVEMAP_RPM_EDIT_MAX = 18000;

    public static readonly int POWERVALVEMAP_APERTURE_EDIT_MIN = 0;

    public static readonly int POWERVALVEMAP_APERTURE_EDIT_STEP = 1;

    public static readonly uint POWERJET_RPM_EDIT_MIN = 0;

    public static readonly uint POWERJET_RPM_EDIT_MAX = 18000;

    public static readonly uint POWERJET_TPS_EDIT_MIN = 0;

    public static readonly uint POWERJET_TPS_EDIT_MAX = 100;

    public static readonly uint POWERJET_FREQUENCY_EDIT_MIN = 10;

    /// <summary>
    /// The power jet accepts RPM from 0 to 18000, TPS from 0 to 100, and frequency from 10 to 100.
    /// </summary>
    public static readonly uint POWERJET_FREQUENCY_EDIT_MAX = 100;

    /*************/
    /* UI ALERTS */
    /*************/

    public static readonly float BATTERY_LEVEL_LOW = 11.5f;

    /****************/
    /* CONFIG LISTS */
    /****************/

    public static readonly List<BaseSparkConfiguration> CONFIG_PRESETS =
    [
        TalmeLiaOneConfiguration.CDI1Cycle0, 
        TalmeLiaOneConfiguration.CDI1Cycle0Bat, 
        TalmeLiaOneConfiguration.CDI1Cycle1, 
        TalmeLiaOneConfiguration.CDI1Cycle1Bat, 
        TalmeLiaOneConfiguration.CDI2Cycle0,
        TalmeLiaOneConfiguration.CDI2Cycle0Bat,
        TalmeLiaOneConfiguration.CDI2Cycle1,
        TalmeLiaOneConfiguration.CDI2Cycle1Bat,
        TalmeLiaOneConfiguration.TCIptsBat,
        TalmeLiaOneConfiguration.TCIas0Bat,
        TalmeLiaOneConfiguration.TCIas1Bat,
    ];

    /****************/
    /* DEMO SETTING */
    /****************/

    public static bool IsDemoModeEnabled = false;

    /*************/
    /* ANALYTICS */
    /*************/

    public static string ANALYTICS_EVENT_VIEW_OPEN = "view_open";
    
    /// <summary>
    /// These event names are plain strings, so each one must match its name in the analytics data
    /// exactly.
    /// </summary>
    public static string ANALYTICS_EVENT_LINK_OPEN = "link_open";

    public static string ANALYTICS_EVENT_MANUAL_OPEN = "manual_open";

    public static string ANALYTICS_EVENT_FWUPGRADE_COMPLETED = "fwupgrade_completed";

    public static string ANALYTICS_EVENT_FWUPGRADE_FAILED = "fwupgrade_failed";

    public static string ANALYTICS_EVENT_FWRESTORE_COMPLETED = "fwrestore_completed";

    public static string ANALYTICS_EVENT_FWRESTORE_FAILED = "fwrestore_failed";

}
