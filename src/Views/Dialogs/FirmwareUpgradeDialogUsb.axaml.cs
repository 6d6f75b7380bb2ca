/*
 * Runs a USB firmware upgrade as a three-step carousel: choose a source, confirm, then upgrade.
 * Opening the dialog shows the source panel. A remote source is checked with VerifyRemoteSource. A
 * local source is a single .bin file that the user picks and that is read into FirmwareFileData.
 * Confirming passes the device and those bytes to Updater and starts it, and cancelling closes the
 * dialog.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalmeLia.Models;
using TalmeLia.ViewModels;
using SparkLibrary.NET.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalmeLia.Views.Dialogs
{
    public partial class FirmwareUpgradeDialogUsb : FirmwareUpgradeDialog
    {

        /// <summary>
        /// These are indices into CarouselSlides, so each value must match the position of its
        /// panel among the slides.
        /// </summary>
        private readonly int PANELID_SELECTSOURCE = 0;
        private readonly int PANELID_PRELIMINARY = 1;
        private readonly int PANELID_UPGRADE = 2;


        public FirmwareUpgradeDialogUsb(DialogHostControl parent, SparkDevice device) : base(parent, device)
        {
            InitializeComponent();
        }

        protected override String GetInterfaceType()
        {
            return "USB";
        }

        public override async void OnOpened()
        {
            base.OnOpened();

            GoToSourceSelection();
        }


        private void GoToSourceSelection()
        {
            CarouselSlides.SelectedIndex = PANELID_SELECTSOURCE;
        }

        private async void RemoteSource_Click (Object sender, RoutedEventArgs e)
        {
            // A failed remote check closes the whole dialog rather than returning to source
            // selection.
            if (await VerifyRemoteSource())
            {
                GoToPreliminary();
            }
            else
            {
                Close();
            }
        }

        private async void LocalSource_Click(Object sender, RoutedEventArgs e)
        {
            TopLevel topLevel = TopLevel.GetTopLevel(this);
            LayoutProgress.Reset();

            // Without a top level there is no storage provider to open the picker, so the dialog
            // closes.
            if (topLevel == null) { Close(); return; }

            // Start async operation to open the dialog.
            var startLocation = await topLevel.StorageProvider.TryGetWellKnownFolderAsync(Avalonia.Platform.Storage.WellKnownFolder.Documents);
            var storageProvider = topLevel.StorageProvider;

            var files = await storageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Choose TalmeLia upgrade file",
                AllowMultiple = false,
                FileTypeFilter = new List<Avalonia.Platform.Storage.FilePickerFileType>
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("TalmeLia Upgrade File (*.bin)") {
                        Patterns = new string[]{"*.bin"}
                    }
                },
                SuggestedStartLocation = startLocation
            });

            // Cancelling the picker returns no files, which leaves the dialog on source selection;
            // AllowMultiple is false, so one file is the only accepted case.
            if (files.Count == 1)
            {
                // The whole file is read into memory at once, and this byte array is what
                // GoToUpgrade later hands to Updater.Configure.
                FirmwareFileData = System.IO.File.ReadAllBytes(files.First().Path.LocalPath);
                SourceType = FirmwareSourceType.LOCAL;
                GoToPreliminary();
            }
        }


        private void GoToPreliminary()
        {
            CarouselSlides.SelectedIndex = PANELID_PRELIMINARY;
        }

        private async void ButtonConfirm_Click(Object sender, RoutedEventArgs e)
        {
            GoToUpgrade();
        }

        private void GoToUpgrade()
        {
            // Progress is cleared before the upgrade panel appears, so it does not show values
            // left from earlier steps.
            LayoutProgress.Reset();
            CarouselSlides.SelectedIndex = PANELID_UPGRADE;

            // Configure runs before Start so the updater has the target device and firmware bytes
            // when it begins.
            Updater.Configure(Device, FirmwareFileData);
            Updater.Start();
        }



        private void ButtonCancel_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
