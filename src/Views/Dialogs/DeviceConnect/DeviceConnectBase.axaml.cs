/*
 * Dialog for choosing how to connect to a device; it closes itself once a device connects. On
 * opening it subscribes to the DeviceConnected event. It closes at once if a connection already
 * exists or no interfaces are available. If Bluetooth or USB is the only interface, it jumps
 * straight into that view; otherwise it shows the picker buttons. Entering a view records it as
 * the current content, so closing can unsubscribe and call OnExited on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ConnectedDevice.NET;
using TalmeLia.Models;
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs.DeviceConnect;

public partial class DeviceConnectBase : DialogControl
{
    /// <summary>
    /// Carousel view entered last. It stays null until a Bluetooth or USB view is chosen, which is
    /// why OnClosing null-checks it.
    /// </summary>
    private DeviceConnectContent CurrentContent;
    /// <summary>
    /// Keeps the handler from being attached twice if OnOpened runs again, which would post the
    /// close action twice per connection.
    /// </summary>
    private bool eventsSubscribed;

    public DeviceConnectBase() : this(null)
    {

    }

    public DeviceConnectBase(DialogHostControl parent) : base(parent)
    {
        InitializeComponent(true);
    }

    private void AppState_DeviceConnected(object sender, EventArgs e)
    {
        // Wrapped so the work can be posted to the UI thread, since it closes the dialog.
        void action()
        {
            // Don't store ElreToDemoDevice as the last known device
            SparkDevice device = AppState.ConnectedDevice;
            // Bluetooth OTA connections are not remembered either.
            if (device is not ElreToDemoDevice && AppState.CurrentCommunicatorInterface != Defines.InterfaceType.BLUETOOTH_LE_OTA)
            {
                App.LOCAL_DB.SetLastKnownDevice(device, AppState.CurrentCommunicatorInterface);
            }
            Close(new DialogResult(DialogResult.ResultType.Ok));
        }
        Dispatcher.UIThread.Post(action);
    }

    public override void OnOpened()
    {
        base.OnOpened();
        SubscribeEvents();
        // Events are subscribed before this check. If a connection already exists, the dialog
        // closes with a plain Close() rather than an Ok result.
        if (AppState.CurrentCommunicator.GetConnectionState() == ConnectionState.CONNECTED)
        {
            SparkLibrary.NET.Logging.LogWarning("Connection Dialog has been opened but a connection is already active. Closing...");
            Close();
        }
        else
        {
            List<Defines.InterfaceType> interfaces = App.GetAvailableInterfaces();
            if (interfaces.Count == 0)
            {
                SparkLibrary.NET.Logging.LogError("Connection Dialog has been opened but there are no available interfaces!");
                Close();
            }
            else if (interfaces.Count == 1 && (interfaces.First() == Defines.InterfaceType.BLUETOOTH_LE || interfaces.First() == Defines.InterfaceType.USB))
            {
                // Only Bluetooth and USB open their view directly here; the picker panel stays
                // hidden in this branch. Any other single interface gets the picker below.
                if (interfaces.First() == Defines.InterfaceType.BLUETOOTH_LE)
                {
                    // Null event args are fine here because the click handlers never read them.
                    ButtonConnectBt_Click(this, null);
                }
                else if (interfaces.First() == Defines.InterfaceType.USB)
                {
                    ButtonConnectUsb_Click(this, null);
                }
            }
            else
            {
                // Only buttons for available interfaces are shown. For example, BLUETOOTH_LE plus
                // SIMULATED shows the Bluetooth and Demo buttons but hides USB.
                ButtonConnectBt.IsVisible = interfaces.Contains(Defines.InterfaceType.BLUETOOTH_LE);
                ButtonConnectUsb.IsVisible = interfaces.Contains(Defines.InterfaceType.USB);
                ButtonConnectDemo.IsVisible = interfaces.Contains(Defines.InterfaceType.SIMULATED);
                CarouselPopupStart_Inner.IsVisible = true;
            }
        }
    }

    public override void OnClosing()
    {
        // Unsubscribes first so no further connection events reach a dialog that is closing.
        UnsubscribeEvents();
        CurrentContent?.OnExited();
        base.OnClosing();
    }

    private void SubscribeEvents()
    {
        if (eventsSubscribed) return;
        AppState.DeviceConnected += AppState_DeviceConnected;
        eventsSubscribed = true;
    }

    private void UnsubscribeEvents()
    {
        if (!eventsSubscribed) return;
        AppState.DeviceConnected -= AppState_DeviceConnected;
        eventsSubscribed = false;
    }

    public void ButtonConnectDemo_Click(object sender, RoutedEventArgs a)
    {
        // If this raises DeviceConnected, the handler closes the dialog but skips storing the demo
        // device.
        AppState.SetCurrentCommunicator(Defines.InterfaceType.SIMULATED).ConnectToDevice(new ElreToDemoDevice(), new Communication.Protocol.TalmeLiaMessageParser());
    }

    public void ButtonConnectBt_Click(object sender, RoutedEventArgs a)
    {
        DeviceConnectBluetooth view = CarouselConnectBtView;
        CurrentContent = view;
        // Selecting the view in the carousel displays it. OnEntered then gives the view this
        // dialog as its BaseContainer.
        CarouselContent.SelectedItem = view;
        view.OnEntered(this);
    }

    public void ButtonConnectUsb_Click(object sender, RoutedEventArgs a)
    {
        DeviceConnectUsb view = CarouselConnectUsbView;
        CurrentContent = view;
        CarouselContent.SelectedItem = view;
        view.OnEntered(this);
    }
}
