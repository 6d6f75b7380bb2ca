/*
 * Shows the connected device's datalogger state and lets the user start or stop recording.
 * RefreshState copies the device's log state into the switch, the saved-log count and a duration
 * label, and runs a one-second UI timer while recording. Toggling the switch sends a
 * set-log-record-state command behind a loading dialog. Its completion is posted to the UI thread,
 * refreshes the view and reports the new state.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Humanizer;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using SparkLibrary.NET.Dialogs.Presets;
using System;

namespace TalmeLia.Views.Datalogger;

public partial class DataloggerConfigurationView : BaseView
{
    /// <summary>
    /// Cleared while RefreshState sets the switch, so that programmatic changes do not send a
    /// command.
    /// </summary>
    protected bool HandleFieldChangedEvents;
    private DispatcherTimer? durationTimer;
    private TimeSpan currentDuration;

    public DataloggerConfigurationView()
    {
        InitializeComponent();
    }

    public override string GetDisplayName() => "Datalogger";

    public override void OnEntered()
    {
        base.OnEntered();
        RefreshState();
    }

    public override async Task<bool> OnExiting()
    {
        if (await base.OnExiting())
            return true;

        // RefreshState starts the timer again when the view is entered while recording.
        StopDurationTimer();
        return false;
    }

    private void RefreshState()
    {
        SparkDevice? device = AppState.ConnectedDevice;
        if (device is null) return;

        HandleFieldChangedEvents = false;

        // If no device is connected, the view keeps whatever it last showed.
        var state = device.State.CurrentLogRecordState;
        if (state.IsRunning)
        {
            SwitchLogger.IsChecked = true;
            SwitchLogger.Content = l18n.Resources.LoggerIsRecording;
            SwitchLogger.Classes.Add("GreenFlashing");
            // The device's duration reseeds the local counter on every refresh, even if the timer
            // is already running.
            currentDuration = device.State.CurrentLogDuration;
            UpdateDurationText();
            TextDuration.IsVisible = true;
            StartDurationTimer();
        }
        else
        {
            SwitchLogger.IsChecked = false;
            SwitchLogger.Content = l18n.Resources.LoggerIsStopped;
            SwitchLogger.Classes.Remove("GreenFlashing");
            TextDuration.IsVisible = false;
            StopDurationTimer();
        }

        TextLogsCount.Text = $"Saved logs on device: {state.LogsCount}";

        HandleFieldChangedEvents = true;
    }

    private async void SwitchLogger_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!HandleFieldChangedEvents) return;

        // A null IsChecked counts as unchecked, so it requests stopping.
        SetLogRecordStateCommandProcessor commandSetLogger = new(SwitchLogger.IsChecked ?? false);
        commandSetLogger.CommandCompleted += LogSetup_Completed;
        AppState.MainView.ShowLoadingDialog();
        commandSetLogger.Start();
    }

    private void LogSetup_Completed(object? sender, CommandProcessor<SetLogRecordStateCommandProcessor.SetLogRecordStateCommandResultData>.CommandCompletedEventArgs e)
    {
        // When HandleCommandProcessorResult returns true, only the view state is refreshed and no
        // message is shown.
        if (HandleCommandProcessorResult(e))
        {
            Dispatcher.UIThread.Post(() =>
            {
                RefreshState();
            });
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            AppState.MainView.HideLoadingDialog();
            RefreshState();

            // The result is read back from the device state after the refresh, not from the switch
            // the user set.
            if (AppState.ConnectedDevice.State.CurrentLogRecordState.IsRunning)
            {
                AppState.MainView.ShowSnackMessage(l18n.Resources.LoggerHasBeenStarted);
            }
            else
            {
                AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, l18n.Resources.LoggerHasBeenStopped, MessageDialog.DialogIcon.Success), null);
            }
        });
    }

    private void UpdateDurationText()
    {
        // Precision 2 keeps the two largest units: 3725 seconds reads as 1 hour, 2 minutes.
        TextDuration.Text = "Recording for " + currentDuration.Humanize(2, maxUnit: Humanizer.TimeUnit.Hour, minUnit: Humanizer.TimeUnit.Second);
    }

    private void StartDurationTimer()
    {
        // This guard stops repeated refreshes while recording from stacking timers that would each
        // add a second per tick.
        if (durationTimer != null) return;
        durationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        durationTimer.Tick += (_, _) =>
        {
            // The count advances locally between refreshes instead of querying the device each
            // second.
            currentDuration = currentDuration.Add(TimeSpan.FromSeconds(1));
            UpdateDurationText();
        };
        durationTimer.Start();
    }

    private void StopDurationTimer()
    {
        durationTimer?.Stop();
        // Cleared so the next StartDurationTimer builds a new timer.
        durationTimer = null;
    }

    private async void ButtonViewer_Click(object? sender, RoutedEventArgs e)
    {
        Navigate(new DataloggerViewerView());
    }
}
