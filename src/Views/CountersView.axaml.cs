/*
 * Shows a connected device's counters (maximum RPM, startup count and run time) and lets the user
 * reset them. Values are fetched by starting a GetCountersCommandProcessor when the view is
 * entered, when Update is clicked, or after a reset finishes. A background task clears the shared
 * CanGetValues flag for GET_INTERVAL milliseconds after each fetch, so further requests in that
 * window are dropped. Reset first asks for confirmation, then shows a loading dialog until the
 * reset command completes and the counters are fetched again.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Humanizer;
using Material.Icons.Avalonia;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;

namespace TalmeLia.Views;

public partial class CountersView : BaseView {
    private Task?  GetReset;
    private readonly int GET_INTERVAL = 500;
    /// <summary>
    /// Volatile because the throttle task writes it on a thread-pool thread while the UI thread
    /// reads it.
    /// </summary>
    private volatile bool  CanGetValues;

    public CountersView() {
        InitializeComponent();
        CanGetValues = true;
        // Created but not started, so its status is Created and the first GetCounters call starts
        // it.
        GetReset = new Task(() => {
                                CanGetValues = false;
                                Thread.Sleep(GET_INTERVAL);
                                CanGetValues = true;
                            }
                           );
    }

    public override void OnEntered() {
        base.OnEntered();
        if (AppState.ConnectedDevice == null) return;

        GetCounters();
    }

    private void GetCounters() {
        // Requests during the throttle window are ignored, e.g. two Update clicks 200 ms apart
        // send one command.
        if (!CanGetValues) return;

        var processor = new GetCountersCommandProcessor();
        processor.CommandCompleted += CountersReceived;
        processor.Start();

        // A task runs only once, so a finished throttle is replaced by a fresh one.
        if (GetReset!.IsCompleted) {
            GetReset = new Task(() => { CanGetValues = false; Thread.Sleep(GET_INTERVAL); CanGetValues = true; });
        }
        // Task.Start throws unless the task is still in the Created state, so a throttle that is
        // already running is left alone.
        if (GetReset.Status == TaskStatus.Created) {
            GetReset.Start();
        }
    }

    private void CountersReceived(object? sender, CommandProcessor<GetCountersCommandProcessor.GetCountersCommandResultData>.CommandCompletedEventArgs e) {
        if (this.HandleCommandProcessorResult(e)) return;

        // Posting keeps all control updates on the UI thread.
        Dispatcher.UIThread.Post(() => {
                                     var counters = e.Result.Counters;
                                     TextMaxRpm.Text = counters.MaxRpm.ToString();
                                     TextStartupTimes.Text = counters.StartupTimes.ToString();
                                     // Minimum and maximum unit are both Hour, so run time is
                                     // always expressed in hours, never days or minutes.
                                     TextRunTime.Text = counters.RunTime.Humanize(2, CultureInfo.CurrentUICulture, TimeUnit.Hour, TimeUnit.Hour);
                                 }
                                );
    }

    private void ButtonCountersUpdate_Clicked(object? sender, RoutedEventArgs e) {
        GetCounters();
    }

    private async void ButtonCountersReset_Clicked(object? sender, RoutedEventArgs e) {
        // An indeterminate (null) toggle counts as unchecked.
        var resetRuntime = ToggleResetRuntime.IsChecked.GetValueOrDefault();

        DialogResult result = await AppState.MainView.OpenDialog(
                                  new MessageDialog(AppState.MainView,
                                                    resetRuntime
                                                        ? l18n.Resources.DoYouReallyWantToResetCountersAndRuntime
                                                        : l18n.Resources.DoYouReallyWantToResetCounters,
                                                    MessageDialog.DialogIcon.Question,
                                                    MessageDialog.DialogButtonType.Cancel,
                                                    MessageDialog.DialogButtonType.Yes
                                                   )
                                 );

        // Cancel or any non-Yes close leaves the counters untouched.
        if (result.Type == DialogResult.ResultType.Yes) {
            AppState.MainView?.ShowLoadingDialog();
            var processor = new ResetCountersCommandProcessor(resetRuntime);
            processor.CommandCompleted += CountersReset;
            processor.Start();
        }
    }

    private void CountersReset(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e) {
        Dispatcher.UIThread.Post(() => {
                                     AppState.MainView.HideLoadingDialog();
                                     // Refreshes to show the reset values, unless the throttle
                                     // window is still active.
                                     GetCounters();
                                 }
                                );
    }

    public override string GetDisplayName() => l18n.Resources.Counters;
}
