/*
 * Asks the user for a PIN, sends it to the device and reacts to the device's reply. The
 * constructor subscribes to the static DeviceMessageReceived event. A PinOk reply closes the
 * dialog, a PinWrong reply shows the error text, and other messages are ignored. Cancel aborts the
 * pending operation and closes with a Cancel result. Closing removes the handler so the static
 * event stops holding this dialog.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using TalmeLia;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using SparkLibrary.NET.Dialogs;
using System.Windows.Input;
using static TalmeLia.AppState;
using static SparkLibrary.NET.Dialogs.DialogResult;

namespace TalmeLia.Views.Dialogs.LockPin
{
    public partial class PinRequestDialog : DialogControl
    {
        /// <summary>
        /// Keeps subscribe and unsubscribe balanced, so repeated calls neither add the handler
        /// twice nor remove it when absent.
        /// </summary>
        private bool eventsSubscribed;

        public PinRequestDialog() : this(null)
        {
        }

        public PinRequestDialog(DialogHostControl parent) : base(parent)
        {
            InitializeComponent();
            SubscribeEvents();
        }

        private void AppState_DeviceMessageReceived(object sender, DeviceMessageReceivedEventArgs e)
        {
            // Posts to the UI thread because Avalonia controls may only be changed there.
            Dispatcher.UIThread.Post(() =>
            {
                switch (e.Message)
                {
                    case PinLockMessage_PinOk:
                        Close();
                        break;

                    case PinLockMessage_PinWrong:
                        TextWrongPin.IsVisible = true;
                        break;

                    default: break;

                }
            });
        }

        private void TextPin_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter reuses the unlock handler; passing null event args works because that
                // handler never reads them.
                ButtonUnlock_Click(this, null);
            }
        }

        private void ButtonUnlock_Click(object sender, RoutedEventArgs e)
        {
            // An empty PIN sends nothing, so no reply comes back and the dialog stays open.
            if (string.IsNullOrEmpty(TextPin.Text)) return;

            ClientApi.Send(new UnlockPinMessage_Pin(TextPin.Text));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancels the device operation first, then closes with a Cancel result.
            ClientApi.CancelCurrentOperation();
            Close(new DialogResult(ResultType.Cancel));
        }

        private void TextHelp_Tapped(object sender, TappedEventArgs e)
        {
            Utils.OpenWebLink(this, App.TALMELIA_UNLOCKPIN_HELP_URL);
        }

        public override void OnClosing()
        {
            UnsubscribeEvents();

            base.OnClosing();
        }

        private void SubscribeEvents()
        {
            if (eventsSubscribed) return;

            DeviceMessageReceived += AppState_DeviceMessageReceived;
            eventsSubscribed = true;
        }

        private void UnsubscribeEvents()
        {
            if (!eventsSubscribed) return;

            DeviceMessageReceived -= AppState_DeviceMessageReceived;
            eventsSubscribed = false;
        }
    }
}
