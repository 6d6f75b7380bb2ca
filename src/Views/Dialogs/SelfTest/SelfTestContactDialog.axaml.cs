/*
 * Asks the user for a contact email address and returns it when the dialog closes. The nested view
 * model is the contact field's data context, and its Email setter checks each value, recording the
 * outcome in IsValid. The Send button and the Enter key both read that flag, and only a valid
 * entry closes the dialog with an OK result carrying the trimmed text.
 */
using System;
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using SparkLibrary.NET.Dialogs;
using TalmeLia.ViewModels;
using TalmeLia.l18n;

namespace TalmeLia.Views.Dialogs.SelfTest;

public partial class SelfTestContactDialog : DialogControl
{
    /// <summary>
    /// Created in the constructor and shared by both handlers to decide whether sending is allowed.
    /// </summary>
    private EmailFieldViewModel ValidatorViewModel;

    public SelfTestContactDialog() : this(null)
    {

    }

    public SelfTestContactDialog(DialogHostControl? parent) : base(parent)
    {
        InitializeComponent();

        ValidatorViewModel = new EmailFieldViewModel();
        FieldContact.DataContext = ValidatorViewModel;
    }

    private void ButtonSend_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidatorViewModel.IsValid)
        {
            return;
        }

        string contact = FieldContact.Text.Trim();
        Close(new DialogResult(DialogResult.ResultType.OK, contact));
    }

    private void FieldContact_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Enter is marked handled even when the entry is invalid.
            e.Handled = true;
            if (!ValidatorViewModel.IsValid)
            {
                return;
            }

            // Neither argument is used by ButtonSend_Click, so a null event argument is harmless.
            ButtonSend_Click(this, null);
        }
        
    }

    public class EmailFieldViewModel : ViewModelBase
    {
        private string _email = string.Empty;

        public string Email
        {
            get => _email;
            set
            {
                if (string.IsNullOrWhiteSpace(value) ||
                    !Regex.IsMatch(
                        value,
                        @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                {
                    IsValid = false;
                    // Throwing skips the assignment below, so _email keeps its previous value and
                    // no change is raised.
                    throw new DataValidationException("Invalid email");
                }
                else
                {
                    IsValid = true;
                }

                _email = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain field raises no change notification, so only the handlers read it.
        /// </summary>
        public bool IsValid;
    }
}
