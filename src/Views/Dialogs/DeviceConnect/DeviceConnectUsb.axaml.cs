/*
 * Drives the USB connection page of the device-connect dialog as a three-slide carousel: wait for
 * the cable, discover, and retry. Entering the page selects the USB communicator, subscribes to
 * device disconnects and shows the first slide. The first slide's button starts a
 * platform-specific discoverer. Its finish event connects to the first device found, or shows the
 * retry slide when discovery fails or finds nothing. A disconnect carrying an error shows a
 * message and goes back to the first slide. Leaving the page removes the subscription and stops
 * any running discoverer.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.Linq;

using TalmeLia.Models;
using TalmeLia.ViewModels;
using TalmeLia.l18n;

using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;

namespace TalmeLia.Views.Dialogs.DeviceConnect;

public partial class DeviceConnectUsb : DeviceConnectContent
{
    private ConnectedDevice.NET.Models.RemoteDevice? FoundDevice;
    /// <summary>
    /// Kept so the discoverer can be stopped and its handler removed; null when no discovery is
    /// running.
    /// </summary>
    private USBDeviceDiscoverBase? Discoverer;
    /// <summary>
    /// Makes subscribing and unsubscribing idempotent, so re-entering the page never attaches the
    /// disconnect handler twice.
    /// </summary>
    private bool eventsSubscribed;

    public DeviceConnectUsb()
    {
        InitializeComponent();
    }

    public override async void OnEntered(DeviceConnectBase parent)
    {
        base.OnEntered(parent);

        AppState.SetCurrentCommunicator(Defines.InterfaceType.USB);
        SubscribeEvents();
        StartStep1_WaitPlug();
    }

    public override void OnExited()
    {
        UnsubscribeEvents();
        StopAndDetachDiscoverer();
        base.OnExited();
    }

    private void StartStep1_WaitPlug()
    {
        CarouselSlides.SelectedItem = Step1_WaitPlug;
    }

    private void ButtonStep1_WaitPlug_Click(object? sender, RoutedEventArgs e)
    {
        StartStep2_Discover();
    }

    private void StartStep2_Discover()
    {
        CarouselSlides.SelectedItem = Step2_Discover;
        // Stops and detaches any earlier discoverer before creating a new one, so a previous run
        // can no longer raise Step2_DiscoverFinished.
        StopAndDetachDiscoverer();

        Discoverer = App.PLATFORM_SPECIFICS.GetUSBDeviceDiscoverer();
        Discoverer.DiscoverFinished += Step2_DiscoverFinished;
        Discoverer.Start();
    }

    private void Step2_DiscoverFinished(object? sender, USBDeviceDiscoverBase.USBDeviceDiscoveredArgs e)
    {
        // The finish event may arrive off the UI thread, so the slide change and the connect call
        // are posted to it.
        Dispatcher.UIThread.Post(() =>
        {
            // An error and an empty device list are handled the same way.
            if (e.Error != null || e.Devices.Count == 0)
            {
                StartStep3_Retry();
                return;
            }

            // When several devices are found, only the first is used.
            FoundDevice = e.Devices.FirstOrDefault();
            SparkDevice spark = new SparkDevice(FoundDevice!.Address);
            AppState.CurrentCommunicator.ConnectToDevice(spark, new Communication.Protocol.TalmeLiaMessageParser());
        });
    }

    private void StartStep3_Retry()
    {
        CarouselSlides.SelectedItem = Step3_Retry;
    }

    private void ButtonStep3_Retry_Click(object? sender, RoutedEventArgs e)
    {
        StartStep1_WaitPlug();
    }

    private void ButtonCancel_Click(object? sender, RoutedEventArgs e)
    {
        AppState.CurrentCommunicator.DisconnectFromDevice(null);
        BaseContainer.Close();
    }


    private void AppState_DeviceDisconnected(object? sender, AppState.DeviceDisconnectedEventArgs e)
    {
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // Disconnects without an error leave the page unchanged.
            if (e.Error != null)
            {
                await OpenDialog(new SparkLibrary.NET.Dialogs.Presets.MessageDialog(this, l18n.Resources.ConnectionFailed, SparkLibrary.NET.Dialogs.Presets.MessageDialog.DialogIcon.Error));
                StartStep1_WaitPlug();
            }
        });

    }

    private void SubscribeEvents()
    {
        if (eventsSubscribed) return;

        AppState.DeviceDisconnected += AppState_DeviceDisconnected;

        eventsSubscribed = true;
    }

    private void UnsubscribeEvents()
    {
        if (!eventsSubscribed) return;

        AppState.DeviceDisconnected -= AppState_DeviceDisconnected;

        eventsSubscribed = false;
    }

    private void StopAndDetachDiscoverer()
    {
        if (Discoverer != null)
        {
            // The handler is removed before Stop, so a finish event raised while stopping does not
            // reach this page.
            Discoverer.DiscoverFinished -= Step2_DiscoverFinished;
            Discoverer.Stop();
            Discoverer = null;
        }
    }
}
