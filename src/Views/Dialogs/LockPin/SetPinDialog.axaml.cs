/*
 * Shows a dialog for creating or removing the lock PIN on the connected device, and picks the
 * layout from whether that device already has a PIN. Each button checks the PIN length and then
 * starts a command processor. Its completion handler switches to the UI thread and closes the
 * dialog with a success result naming the action, but only if no error came back. A nested view
 * model rejects PINs that are not 4 to 8 digits, and a nested item raises change notifications for
 * a function's lock flag.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Communication.Protocol;
using TalmeLia.l18n;
using TalmeLia.Models;
using TalmeLia.ViewModels;
using SparkLibrary.NET.Dialogs;
using System.Text.RegularExpressions;
using Avalonia.Data;
using Avalonia.Media;
using System.ComponentModel;
using TalmeLia.Communication.Protocol.Messages.Client.V1;

namespace TalmeLia.Views.Dialogs.LockPin;

public partial class SetPinDialog : DialogControl
{
    /// <summary>
    /// Sent as the payload of a successful DialogResult, so the caller can tell which action
    /// finished.
    /// </summary>
    public enum SetPinResult
    {
        PIN_SET,
        PIN_REMOVED,
    }

    public SetPinDialog() : this(null) { }

    public SetPinDialog(DialogHostControl? parent) : base(parent)
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // Returning early in the designer skips reading AppState.ConnectedDevice.
        if (Avalonia.Controls.Design.IsDesignMode)
        {
            return;
        }

        SparkDevice device = AppState.ConnectedDevice;

        // Each layout shows only when HasPinSet equals its literal, so at most one of them is
        // visible.
        LayoutCreatePin.IsVisible = device.HasPinSet == false;
        LayoutDeletePin.IsVisible = device.HasPinSet == true;

        DataContext = new SetPinViewModel();
    }

    private void ButtonCreate_Click(object sender, RoutedEventArgs e)
    {
        string pin = FieldPinCreate.Text;
        // This checks only the character count: "123" or "123456789" returns and nothing is sent.
        if (pin.Length < 4 || pin.Length > 8)
        {
            return;
        }

        SetPinCommandProcessor process = new(pin);
        process.CommandCompleted += SetPin_CommandCompleted;
        process.Start();
    }

    private void SetPin_CommandCompleted(object? sender, Communication.Protocol.Processor.CommandProcessor<Communication.Protocol.Processor.CommandResultData>.CommandCompletedEventArgs e)
    {
        // Close changes the UI, so it is queued on the UI thread instead of running on whatever
        // thread raised the event.
        Dispatcher.UIThread.Post(() =>
        {
            // On error the dialog stays open, as no PIN was set.
            if (e.Error == null)
            {
                Close(new DialogResult(DialogResult.ResultType.Success, SetPinResult.PIN_SET));
            }
        });
    }

    private void ButtonDelete_Click(object sender, RoutedEventArgs e)
    {
        string pin = TextPinUnset.Text;
        if (pin.Length < 4 || pin.Length > 8)
        {
            return;
        }

        // The callback captures the local pin string from the click, so editing the field later
        // does not change what gets sent.
        RemovePinCommandProcessor process = new((s, a) => 
        {
            // Cache the pin to make further commands to the device.
            ClientApi.Send(new UnlockPinMessage_Pin(pin));
        });
        process.CommandCompleted += RemovePin_CommandCompleted;
        process.Start();
    }

    private void RemovePin_CommandCompleted(object? sender, Communication.Protocol.Processor.CommandProcessor<Communication.Protocol.Processor.CommandResultData>.CommandCompletedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (e.Error == null)
            {
                Close(new DialogResult(DialogResult.ResultType.Success, SetPinResult.PIN_REMOVED));
            }
        });
    }

    private class SetPinViewModel : ViewModelBase
    {
        private string _pin = string.Empty;
        public string Pin
        {
            get => _pin;
            set
            {
                // A value such as "12a4" or "123" throws, and _pin keeps its old value; "12345" is
                // accepted.
                if (string.IsNullOrWhiteSpace(value) || !Regex.IsMatch(value, @"^\d{4,8}$"))
                {
                    throw new DataValidationException(l18n.Resources.PinNotValid);
                }

                _pin = value;
                OnPropertyChanged(nameof(Pin));
            }
        }
    }

    private class LockedFunctionItem : INotifyPropertyChanged
    {
        public SparkDevice.LockedFunction Feature { get; }
        /// <summary>
        /// Setting this directly skips the change notification that IsLocked raises.
        /// </summary>
        public bool _isLocked { get; set; }
        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                // The event is raised only on a real change, so setting the same value twice
                // raises nothing.
                if (_isLocked != value)
                {
                    _isLocked = value;
                    OnPropertyChanged(nameof(IsLocked));
                }
            }
        }

        public LockedFunctionItem(SparkDevice.LockedFunction feature, bool isLocked)
        {
            Feature = feature;
            // Nothing can be subscribed yet during construction, so this assignment notifies no
            // one.
            IsLocked = isLocked;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
