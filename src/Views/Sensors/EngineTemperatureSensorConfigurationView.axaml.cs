/*
 * Loads the connected device's engine temperature sensor settings into the form, lets the user
 * choose an NTC input type and edit its values, and sends them back to the device. OnEntered fills
 * the input combo and the fields from device state, then clears IsChanged. The combo handler shows
 * the TR or Beta layout for the chosen type and marks the view changed. Saving checks the beta
 * value, then builds a SetSensorsCommandProcessor whose other sensors' settings are copied from
 * current device state. It starts the processor behind a loading dialog, and ConfigurationApplied
 * finishes the work on the UI thread.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Models;
using TalmeLia.Views.Controls;
using SparkLibrary.NET.Dialogs.Presets;

namespace TalmeLia.Views.Sensors
{
    public partial class EngineTemperatureSensorConfigurationView : BaseView
    {
        public EngineTemperatureSensorConfigurationView()
        {
            InitializeComponent();
        }

        public override string GetDisplayName()
        {
            return TalmeLia.l18n.Resources.EngineTemperature;
        }

        public override void OnEntered()
        {
            base.OnEntered();

            SparkDevice device = AppState.ConnectedDevice;

            // With no connected device the controls keep whatever they held before, and IsChanged
            // is not reset.
            if (device == null)
                return;
            
            var inputTypes = device.GetSupportedNtcInputTypes();

            // Clearing first keeps entries from piling up each time the view is entered again.
            ComboInputs.Items.Clear();
            foreach (var inputType in inputTypes)
            {
                var item = new InputItem(inputType);
                ComboInputs.Items.Add(item);

                // If no supported type matches the stored one, nothing is selected and both
                // layouts keep their previous visibility.
                if (device.State.EngineTemperatureSensor.InputType == inputType)
                {
                    ComboInputs.SelectedItem = item;
                }
            }

            // The combo is filled before ActivateHandlers is cleared, so its selection change runs
            // normally. Only the field assignments below happen with ActivateHandlers false.
            ActivateHandlers = false;

            ToggleEnable.IsChecked = device.State.EngineTemperatureSensor.Enabled;
            FieldTMin.Value = device.State.EngineTemperatureSensor.TMin;
            FieldTMax.Value = device.State.EngineTemperatureSensor.TMax;
            FieldRMin.Value = device.State.EngineTemperatureSensor.RMin;
            FieldRMax.Value = device.State.EngineTemperatureSensor.RMax;
            // Beta is held as a float in device state and cast to decimal for the numeric field.
            FieldBeta.Value = (decimal)device.State.EngineTemperatureSensor.Beta;
            FieldT0.Value = device.State.EngineTemperatureSensor.T0;
            FieldR0.Value = device.State.EngineTemperatureSensor.R0;
            // A stored threshold of 0 means no warning, so the checkbox starts unchecked. Saving
            // with it unchecked sends 0 again.
            CheckWarning.IsChecked = device.State.EngineTemperatureSensor.WarningThreshold != 0;
            FieldWarning.Value = device.State.EngineTemperatureSensor.WarningThreshold;

            ActivateHandlers = true;

            // Selecting the stored input above ran ComboInputs_SelectionChanged, which set
            // IsChanged to true. This line clears it so a freshly loaded view does not count as
            // edited.
            IsChanged = false;
        }

        private void ComboInputs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = ComboInputs.SelectedItem as InputItem;
            if (selected == null)
                return;

            var inputType = selected.Type;
            // Only the layout matching the chosen type is visible. A type that is neither TR nor
            // Beta hides both.
            LayoutTR.IsVisible   = inputType == SparkDevice.NtcInputType.NTC_INPUT_TR;
            LayoutBeta.IsVisible = inputType == SparkDevice.NtcInputType.NTC_INPUT_BETA;

            IsChanged = true;
        }

        private void ButtonSave_Tapped(object sender, TappedEventArgs e)
        {
            SparkDevice device = AppState.ConnectedDevice;

            var inputItem = (ComboInputs.SelectedItem as InputItem);

            // Only a beta input sends the Beta field; any other input is sent with beta 0, which
            // the device state reads as a TR input. A beta input needs a non-zero value or
            // nothing is sent.
            if (inputItem?.Type == SparkDevice.NtcInputType.NTC_INPUT_BETA)
            {
                if (FieldBeta.Value == 0)
                {
                    AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, TalmeLia.l18n.Resources.BetaIsNotValidPleaseCheck));
                    return;
                }
            }

            // Only the engine temperature values come from the form. Every other argument is read
            // back from device state, so one combined command leaves the other sensors' settings
            // as they were.
            bool   AirPressureSensorEnabled   = device.State.AirPressureSensor.Enabled;
            float  AirPressureSensorBarConvert= device.State.AirPressureSensor.BarmVoltConversion;
            float  AirPressureSensorScaleMin  = device.State.AirPressureSensor.ScaleMin;
            float  AirPressureSensorScaleMax  = device.State.AirPressureSensor.ScaleMax;
            float  AirPressureSensorOffset    = device.State.AirPressureSensor.Offset;
            bool   KnockSensorEnabled         = device.State.KnockSensor.Enabled;
            uint   KnockSensorSensitivity     = device.State.KnockSensor.Sensitivity;
            uint   KnockSensorTimeWindow      = device.State.KnockSensor.TimeWindow;
            bool   EngineTemperatureSensorEnabled   = ToggleEnable.IsChecked.Value;
            // The int casts truncate the decimal field values toward zero, so 12.7 is sent as 12.
            int    EngineTemperatureSensorTMin      = (int)FieldTMin.Value.Value;
            int    EngineTemperatureSensorTMax      = (int)FieldTMax.Value.Value;
            int    EngineTemperatureSensorRMin      = (int)FieldRMin.Value.Value;
            int    EngineTemperatureSensorRMax      = (int)FieldRMax.Value.Value;
            float  EngineTemperatureSensorBeta      = inputItem?.Type == SparkDevice.NtcInputType.NTC_INPUT_BETA ? (float)FieldBeta.Value.Value : 0;
            int    EngineTemperatureSensorT0        = (int)FieldT0.Value.Value;
            int    EngineTemperatureSensorR0        = (int)FieldR0.Value.Value;
            // With the warning checkbox unchecked the threshold sent is 0 whatever the field
            // holds. For example, an unchecked box with 85 in the field still sends 0.
            int    EngineTemperatureSensorWarn      = CheckWarning.IsChecked.Value ? (int)FieldWarning.Value.Value : 0;
            bool   ThermocoupleSensorEnabled        = device.State.ThermocoupleSensor.Enabled;
            int    ThermocoupleSensorWarning        = device.State.ThermocoupleSensor.WarningThreshold;
            bool   LambdaSensorEnabled              = device.State.LambdaSensor.Enabled;

            var processor = new SetSensorsCommandProcessor(
                AirPressureSensorEnabled,
                AirPressureSensorBarConvert,
                AirPressureSensorScaleMin,
                AirPressureSensorScaleMax,
                AirPressureSensorOffset,
                KnockSensorEnabled,
                KnockSensorSensitivity,
                KnockSensorTimeWindow,
                EngineTemperatureSensorEnabled,
                EngineTemperatureSensorTMin,
                EngineTemperatureSensorTMax,
                EngineTemperatureSensorRMin,
                EngineTemperatureSensorRMax,
                EngineTemperatureSensorBeta,
                EngineTemperatureSensorT0,
                EngineTemperatureSensorR0,
                EngineTemperatureSensorWarn,
                ThermocoupleSensorEnabled,
                ThermocoupleSensorWarning,
                LambdaSensorEnabled
            );
            // The handler is attached before Start, so it is in place when the command completes.
            processor.CommandCompleted += ConfigurationApplied;
            
            AppState.MainView?.ShowLoadingDialog();
            processor.Start();
        }

        private void ConfigurationApplied(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
        {
            // When HandleCommandProcessorResult returns true, none of the success steps below run,
            // and IsChanged stays set.
            if (HandleCommandProcessorResult(e))
                return;

            // The completion event is not assumed to arrive on the UI thread, so the control and
            // dialog updates are posted to the dispatcher.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => {
                IsChanged = false;
                AppState.MainView?.HideLoadingDialog();
                AppState.MainView.ShowSnackMessage(TalmeLia.l18n.Resources.TheConfigurationHasBeenApplied);
            });
        }

        /// <summary>
        /// Wraps an input type so the combo shows a localized name. ToString and DisplayName both
        /// look up the resource whose key is the enum value's description.
        /// </summary>
        private class InputItem
        {
            public SparkDevice.NtcInputType Type;

            public string DisplayName
            {
                get
                {
                    return TalmeLia.l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type));
                }
            }

            public InputItem(SparkDevice.NtcInputType type)
            {
                this.Type = type;
            }

            public override string ToString()
            {
                return TalmeLia.l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type));
            }
        }
    }
}
