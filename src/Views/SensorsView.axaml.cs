using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;
using TalmeLia.Views.Controls;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalmeLia.Views
{
    /// <summary>
    /// Sensors view.
    /// </summary>
    public partial class SensorsView : BaseView
    {
        /// <summary>
        /// Continuous information values fetch.
        /// </summary>
        private Task ContinuousSensorsGet;

        /// <summary>
        /// If the sensors are currently being pulled continuously.
        /// </summary>
        private volatile bool ContinuousSensorsCheck;

        /// <summary>
        /// Delay between sensor checks.
        /// </summary>
        private readonly int CONTINUOUS_SENSOR_CHECK_INTERVAL = 1000;

        private Task GetReset;

        private volatile bool CanGetValues;
        private readonly int GET_INTERVAL = 500;

        /// <summary>
        /// Initialize the view.
        /// </summary>
        public SensorsView()
        {
            InitializeComponent();

            ContinuousSensorsCheck = false;
            CanGetValues = true;
            // While this task runs, CanGetValues stays false for GET_INTERVAL (500 ms), and
            // GetSensors returns without sending anything.
            GetReset = new Task(() =>
            {
                CanGetValues = false;
                Thread.Sleep(GET_INTERVAL);
                CanGetValues = true;
            });
        }

        /// <summary>
        /// When entering the view.
        /// </summary>
        public override void OnEntered()
        {
            base.OnEntered();

            var device = AppState.ConnectedDevice;

            // With no device connected, nothing is fetched and the labels keep their placeholders.
            if (device is null)
            {
                return;
            }

            if (device.SupportsSensors())
            {
                GetSensors();
            }
            else
            {
                // A device without sensor support has nothing to show here, so the view is left at
                // once.
                GoBack();
            }
        }

        /// <summary>
        /// Exiting from the view.
        /// </summary>
        /// <returns>If we are ready to leave.</returns>
        public override async Task<bool> OnExiting()
        {
            if (await base.OnExiting())
            {
                return true;
            }

            // The polling loop sees the volatile flag at its next check, within one interval.
            ContinuousSensorsCheck = false;

            return false;
        }

        /// <summary>
        /// Get the sensors.
        /// </summary>
        private void GetSensors()
        {
            if(!CanGetValues)
            {
                return;
            }
          
            var cp = new GetSensorsCommandProcessor();
            cp.CommandCompleted += SensorsReceived;
            cp.Start();

            // A task runs only once, so a finished throttle is replaced by a fresh one.
            if (GetReset.IsCompleted)
            {
                GetReset = new Task(() => { CanGetValues = false; Thread.Sleep(GET_INTERVAL); CanGetValues = true; });
            }
            if (GetReset.Status == TaskStatus.Created)
            {
                GetReset.Start();
            }
        }

        /// <summary>
        /// Set the fetch sensors.
        /// </summary>
        private void SensorsReceived(object? sender, GetSensorsCommandProcessor.CommandCompletedEventArgs e)
        {
            // During continuous update HandleCommandProcessorResult is not called, so every result
            // goes straight to the labels; a failed request has none and is skipped.
            if ((!ContinuousSensorsCheck && HandleCommandProcessorResult(e)) || e.Error != null)
            {
                return;
            }

            // The completion event may be raised off the UI thread, so the labels are only touched
            // inside a posted action.
            Dispatcher.UIThread.Post(() =>
            {
                var sensors = e.Result.Sensors;
                TextSensorTps.Text = string.Format("{0} %", sensors.Tps.ToString(App.FLOAT_FORMAT_2));
                TextThermocouple.Text = string.Format("{0} {1}", sensors.Thermocouple.ToString(App.FLOAT_FORMAT_2), App.DEGREE_CELSIUS);
                TextKnocks.Text = sensors.Knocks.ToString();
                TextAirTemp.Text = string.Format("{0} {1}", sensors.AirTemperature.ToString(App.FLOAT_FORMAT_2), App.DEGREE_CELSIUS);
                TextAirPress.Text = string.Format("{0} mBar", sensors.AirPressure.ToString(App.FLOAT_FORMAT_2));

                // Voltage is shown only for a battery-operated device not connected over USB;
                // every other case shows "-", also a device that disconnected meanwhile.
                if (AppState.ConnectedDevice?.IsBatteryOperated() == true && AppState.CurrentCommunicator is not UsbCommunicator)
                {
                    TextVoltage.Text = string.Format("{0} V", sensors.BoardVin.ToString(App.FLOAT_FORMAT_2));
                }
                else
                {
                    TextVoltage.Text = "-";
                }
            });
        }

        /// <summary>
        /// On update clicked.
        /// </summary>
        private void ButtonSensorsUpdate_Clicked(object? sender, RoutedEventArgs e)
        {
            GetSensors();
        }

        /// <summary>
        /// On continuous update
        /// </summary>
        private void ToggleSensorsContinuousUpdate_Changed(object? sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; the cast relies on the switch never being left in the
            // indeterminate state.
            ContinuousSensorsCheck = (bool)ToggleSensorsContinuousUpdate.IsChecked!;

            // A loop still running from before the switch went off sees the flag again and goes
            // on, so a second one is not started.
            if (ContinuousSensorsCheck && (ContinuousSensorsGet is null || ContinuousSensorsGet.IsCompleted))
            {
                // The loop runs off the UI thread and sends at most one request per interval. It
                // ends when the flag is cleared by the toggle, OnExiting or Dispose, or when the
                // device disconnects.
                ContinuousSensorsGet = new Task(() =>
                {
                    while (ContinuousSensorsCheck && AppState.ConnectedDevice is not null)
                    {
                        GetSensors();

                        // Blocks this worker thread for one second (1000 ms) between requests.
                        Thread.Sleep(CONTINUOUS_SENSOR_CHECK_INTERVAL);
                    }
                });
                ContinuousSensorsGet.Start();
            }
        }

        /// <summary>
        /// On apply sensors tapped.
        /// </summary>
        private void ButtonApplySensors_Tapped(object? sender, TappedEventArgs e)
        {
        }

        /// <summary>
        /// The configuration has been applied to the device.
        /// </summary>
        private void ConfigurationApplied(object? sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
        {
            if (HandleCommandProcessorResult(e))
            {
                return;
            }

            Dispatcher.UIThread.Post(() =>
            {
                IsChanged = false;
                AppState.MainView?.HideLoadingDialog();

                AppState.MainView!.ShowSnackMessage(l18n.Resources.TheConfigurationHasBeenApplied);
            });
        }

        /// <summary>
        /// Get the display name.
        /// </summary>
        /// <returns>The display name.</returns>
        public override string GetDisplayName()
        {
            return l18n.Resources.Sensors;
        }

        public override void Dispose()
        {
            // The loop is not awaited, so one more request may still be sent after disposal.
            ContinuousSensorsCheck = false;

            base.Dispose();
        }
    }
}
