/*
 * Runs the Bluetooth LE step of the device-connect dialog. On entry it makes BLE the current
 * communicator, subscribes to its discovery events and starts a scan. Devices found during the
 * scan are collected by address on the UI thread. When the scan ends, the handler shows an error
 * or "none found" message, connects on its own to a single device (once), or fills the list so the
 * user can pick one. OnExited removes the handlers that OnEntered added, so each entry must be
 * paired with an exit.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Exceptions;
using ConnectedDevice.NET.Models;
using TalmeLia.Communication.Protocol;
using TalmeLia.l18n;
using TalmeLia.Models;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs.Presets;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using static TalmeLia.Defines;

namespace TalmeLia.Views.Dialogs.DeviceConnect
{
    public partial class DeviceConnectBluetooth : DeviceConnectContent
    {
        /// <summary>
        /// Starts true and is cleared after the first automatic connection. A later scan that finds
        /// one device therefore lists it instead of connecting again.
        /// </summary>
        private bool AutoConnect;
        /// <summary>
        /// Keyed by device address, so repeated reports of the same device keep only the first
        /// entry. It is never cleared, so devices from earlier scans stay in it.
        /// </summary>
        private ConcurrentDictionary<string, RemoteDevice> FoundDevices;
        private DeviceCommunicator communicator;

        public DeviceConnectBluetooth()
        {
            InitializeComponent();
            FoundDevices = new ConcurrentDictionary<string, RemoteDevice>();
            AutoConnect = true;
        }

        public override void OnEntered(DeviceConnectBase parent)
        {
            base.OnEntered(parent);

            // The instance is kept in a field so OnExited detaches the handlers from the same
            // communicator they were attached to.
            communicator = AppState.SetCurrentCommunicator(InterfaceType.BLUETOOTH_LE);
            communicator.DeviceDiscovered += ConnectedDeviceManager_DeviceDiscovered;
            communicator.DiscoverDevicesFinished += ConnectedDeviceManager_DiscoverDevicesFinished;

            StartDiscovery();
        }

        public override void OnExited()
        {
            communicator.DeviceDiscovered -= ConnectedDeviceManager_DeviceDiscovered;
            communicator.DiscoverDevicesFinished -= ConnectedDeviceManager_DiscoverDevicesFinished;

            base.OnExited();
        }

        private void StartDiscovery()
        {
            AppState.CurrentCommunicator.DiscoverDevices(CancellationToken.None);
            // The button stays disabled until the finish handler re-enables it, so the user cannot
            // start another scan from it while one is running.
            ButtonSearch.IsEnabled = false;
            ProgressDiscovery.IsVisible = true;
        }

        public void ButtonSearch_Click(object sender, RoutedEventArgs a)
        {
            StartDiscovery();
        }

        private void ConnectedDeviceManager_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // Adding on the UI thread keeps dictionary updates in order with the reads done in the
            // finish handler, which also runs there.
            Dispatcher.UIThread.Post(() =>
            {
                RemoteDevice discoveredDevice = e.DiscoveredDevice;

                if (!FoundDevices.ContainsKey(discoveredDevice.Address))
                {
                    FoundDevices.TryAdd(discoveredDevice.Address, discoveredDevice);
                }
            });
        }

        private void ConnectedDeviceManager_DiscoverDevicesFinished(object? sender, DiscoverDevicesFinishedEventArgs e)
        {
            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                ProgressDiscovery.IsVisible = false;
                ButtonSearch.IsEnabled = true;
                ListDevices.IsEnabled = true;

                if (e.Error != null)
                {
                    // A missing-permission error is deliberately silent. Other errors, except a
                    // disabled adapter, are shown generically and logged.
                    if (e.Error is AdapterDisabledException)
                    {
                        await OpenDialog(new MessageDialog(this, l18n.Resources.PleaseTurnOnBluetoothToContinue));
                    }
                    else if (e.Error is MissingPermissionException)
                    {
                        // Do nothing
                    }
                    else
                    {
                        await OpenDialog(new MessageDialog(this, l18n.Resources.AnErrorOccurred));
                        Analytics.LogError(e.Error);
                    }
                }
                else
                {
                    // Example: with one device found and AutoConnect true, it connects directly. A
                    // later scan with one device goes to the list branch.
                    if (FoundDevices.Count == 0)
                    {
                        await OpenDialog(new MessageDialog(this, l18n.Resources.NoDevicesFoundAround));
                    }
                    else if (FoundDevices.Count == 1 && AutoConnect == true)
                    {
                        RemoteDevice remoteDevice = FoundDevices.First().Value;
                        ConnectToDevice(new SparkDevice(remoteDevice));
                        AutoConnect = false;
                    }
                    else
                    {
                        // The handler is detached while ItemsSource is replaced, so a selection
                        // change raised by the reset does not start a connection.
                        ListDevices.SelectionChanged -= ListDevices_SelectionChanged;
                        ListDevices.ItemsSource = FoundDevices.Values.ToList<RemoteDevice>();
                        ListDevices.SelectionChanged += ListDevices_SelectionChanged;
                    }
                }
            });
        }

        private void ListDevices_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (ListDevices.SelectedItem != null)
            {
                RemoteDevice remoteDevice = ListDevices.SelectedItem as RemoteDevice;
                ConnectToDevice(new SparkDevice(remoteDevice));
            }
        }

        private void ConnectToDevice(SparkDevice device)
        {
            // The discovery progress indicator is reused to show that a connection is in progress.
            // The list is disabled so a second selection cannot start another connect. It is only
            // re-enabled when a scan finishes.
            ProgressDiscovery.IsVisible = true;
            ListDevices.IsEnabled = false;
            AppState.CurrentCommunicator.ConnectToDevice(device, new TalmeLiaMessageParser());
        }
    }
}
