/*
 * Dialog for editing one base timing value in a numeric field. The field is bounded by the App
 * timing-edit limits and shows one decimal place. The OK button closes the dialog with the field's
 * value as its result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SparkLibrary.NET.Dialogs;
using System.Globalization;

namespace TalmeLia.Views.Dialogs.Maps
{
    public partial class SetBaseTimingDialog : DialogControl
    {
        /// <summary>
        /// Nullable .Value throws when the field has been cleared.
        /// </summary>
        public decimal UserValue => this.FieldValue.Value!.Value;

        public SetBaseTimingDialog() : this(null, 50)
        {
        }

        public SetBaseTimingDialog(DialogHostControl? parent, decimal initialValue) : base(parent)
        {
            this.InitializeComponent();

            this.FieldValue.Maximum = App.TIMINGMAP_TIMING_EDIT_MAX;
            this.FieldValue.Increment = App.TIMINGMAP_TIMING_EDIT_STEP;
            this.FieldValue.Minimum = App.TIMINGMAP_TIMING_EDIT_MIN;
            this.FieldValue.NumberFormat = new NumberFormatInfo { NumberDecimalDigits = 1 };
            // "F" takes its digits from NumberFormat; without it the value shows as 20, not 20.0.
            this.FieldValue.FormatString = "F";
            // Rounds to match the one-digit display; decimal.Round rounds midpoints to even, so
            // 12.34 gives 12.3 and 12.25 gives 12.2.
            this.FieldValue.Value = decimal.Round(initialValue, 1);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Passes the nullable field value, not UserValue, so a cleared field gives a null
            // result.
            this.Close(new DialogResult(DialogResult.ResultType.OK, this.FieldValue.Value));
        }
    }
}
