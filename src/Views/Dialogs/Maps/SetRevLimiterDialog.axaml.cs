/*
 * Dialog for editing an RPM rev limit with an enable toggle. The field is bounded by the App
 * RPM-edit limits, and the toggle's starting state comes from the initial value. OK closes the
 * dialog with the chosen RPM, or 0 when the limiter is turned off.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SparkLibrary.NET.Dialogs;
using System.Globalization;

namespace TalmeLia.Views.Dialogs.Maps
{
    public partial class SetRevLimiterDialog : DialogControl
    {
        public SetRevLimiterDialog() : this(null, 0)
        {
        }

        public SetRevLimiterDialog(DialogHostControl? parent, uint initialValue) : base(parent)
        {
            this.InitializeComponent();

            this.FieldValue.Maximum = App.TIMINGMAP_RPM_EDIT_MAX - App.TIMINGMAP_RPM_EDIT_STEP; //One step below the maximum, since the maximum value means the rev limiter is disabled
            this.FieldValue.Increment = App.TIMINGMAP_RPM_EDIT_STEP;
            this.FieldValue.Minimum = App.TIMINGMAP_RPM_EDIT_MIN;
            this.FieldValue.Value = initialValue;
            this.FieldValue.NumberFormat = new NumberFormatInfo { NumberDecimalDigits = 0 };

            // Treats 0 and the RPM-edit maximum as "disabled": 0 leaves the toggle off, and any
            // value strictly between them turns it on.
            this.ToggleEnable.IsChecked = this.FieldValue.Value > 0 && this.FieldValue.Value < App.TIMINGMAP_RPM_EDIT_MAX;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true keeps the field value;
            // anything else returns 0 to mean the limiter is disabled.
            uint ret = (this.ToggleEnable.IsChecked == true ? Convert.ToUInt32(this.FieldValue.Value) : 0);
            this.Close(new DialogResult(DialogResult.ResultType.OK, ret));
        }
    }
}
