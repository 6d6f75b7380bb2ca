/*
 * Runs a firmware upgrade over BLE inside a dialog. When the dialog opens it checks the remote
 * firmware source and then shows the preliminary panel. If the check fails, the dialog closes. The
 * continue button switches to the progress panel, keeps the screen awake, configures the inherited
 * updater with the connected device and the firmware data, and starts it. Updater progress and
 * finish events are handled on the UI thread. OTA errors show a warning and cancel the dialog,
 * while other outcomes go to the base handling.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using TalmeLia.Models;
using SparkLibrary.NET.Dialogs;
using DialogHostAvalonia;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Data.Converters;
using TalmeLia.l18n;
using Material.Icons;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs.Presets;
using System.Text.Json;
using CommunityToolkit.Mvvm.DependencyInjection;
using Avalonia.Media.Imaging;
using Material.Styles.Models;
using Microsoft.Extensions.Logging;
using TalmeLia.Views.Controls;
using TalmeLia.Views.Dialogs;
using System.Diagnostics.CodeAnalysis;
using TalmeLia.ViewModels;
using TalmeLia.Communication.Protocol.Exceptions;
using System.IO.Compression;
using System.ComponentModel.Design.Serialization;

namespace TalmeLia.Views.Dialogs;

public partial class FirmwareUpgradeDialogBle : FirmwareUpgradeDialog
{
    readonly int PANELID_PRELIMINARY = 1;
    readonly int PANELID_UPGRADE = 2;
    /// <summary>
    /// Not initialized, so it is 0, the first carousel slide.
    /// </summary>
    readonly int PANELID_FWSOURCE;

    public FirmwareUpgradeDialogBle(DialogHostControl parent, SparkDevice device) : base(parent, device)
    { 
        InitializeComponent();
    }

    public override void OnOpened()
    {
        base.OnOpened();
        GoToFirmwareSource();
    }

    public override void OnClosing()
    {
        App.PLATFORM_SPECIFICS.SetScreenAlwaysOn(false);
        base.OnClosing();
    }

    protected override void UpdateProgressed(object? sender, double e)
    {
        // Runs on the UI thread because it updates the progress control.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The progress value is a fraction, so 0.42 is shown as 42.
            LayoutProgress.SetProgress(e * 100);
        });
    }

    protected override void UpdateFinished(object? sender, FirmwareUpdaterBase.FirmwareUpdateFinishedArgs e)
    {
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            if (e.Error is OtaUpgradeException ex)
            {
                // A wrong-USB-source reboot error gets its own message asking for a charger rather
                // than a PC.
                if (ex.ErrorType == SparkDevice.OtaRebootErrorType.WRONG_USB_SOURCE)
                {
                    await OpenDialog(new MessageDialog(this, l18n.Resources.PleaseConnectYourUnitToAnUsbChargerNotPc, MessageDialog.DialogIcon.WARNING));
                }
                else
                {
                    await OpenDialog(new MessageDialog(this, l18n.Resources.AnErrorOccurred, MessageDialog.DialogIcon.WARNING));
                }
                Close(new DialogResult(DialogResult.ResultType.CANCEL, true));
            }
            else
            {
                base.UpdateFinished(sender, e);
            }
        });
    }

    protected override string GetInterfaceType()
    {
        return "BLE";
    }

    async void GoToFirmwareSource()
    {
        // If verification fails, the dialog closes before reaching the upgrade panel.
        if (await VerifyRemoteSource())
        {
            GoToPreliminary();
        }
        else
        {
            Close();
        }

    }

    void GoToPreliminary() {
        CarouselSlides.SelectedIndex = PANELID_PRELIMINARY;
    }

    private async void ButtonContinue_Click(object? sender, RoutedEventArgs e)
    {
        GoToUpgrade();
    }

    void GoToUpgrade()
    {
        // Stays on during the upgrade; OnClosing turns it off again.
        App.PLATFORM_SPECIFICS.SetScreenAlwaysOn(true);
        // Cleared before the panel is shown so an earlier run's progress does not appear.
        LayoutProgress.Reset();
        CarouselSlides.SelectedIndex = PANELID_UPGRADE;
        // Must come before Start so the updater knows the target device and the firmware data.
        Updater.Configure(AppState.ConnectedDevice, FirmwareFileData);
        Updater.Start();
    }

    private void ButtonCancel_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
