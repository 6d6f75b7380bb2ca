/*
 * Holds the app-wide connection state and turns low-level communicator callbacks into app events.
 * Communicators are registered per interface type and one of them is current. Every communicator
 * added through AddCommunicator feeds the same handlers, and those handlers act on the current
 * communicator and its device. On connect, a startup command processor runs first; DeviceConnected
 * is raised and the engine view-model is reset only when startup succeeds. On disconnect the event
 * is raised and errors other than connection failures are logged. Each received message first
 * updates the device state or the engine view-model, then is forwarded through
 * DeviceMessageReceived.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication.Protocol;
using Plugin.BLE.Abstractions.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V2;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using TalmeLia.Views;
using SparkLibrary.NET;
using System;
using System.Collections.Generic;

namespace TalmeLia
{
    public static class AppState
    {
        /// <summary>
        /// Carries the device that completed startup; it is raised only after the startup command
        /// processor reports success.
        /// </summary>
        public class DeviceConnectedEventArgs : EventArgs
        {
            public DeviceConnectedEventArgs(SparkDevice d)
            {
                Device = d;
            }

            public SparkDevice Device { get; private set; }
        }

        public class DeviceDisconnectedEventArgs : EventArgs
        {
            public DeviceDisconnectedEventArgs(Exception e)
            {
                Error = e;
            }

            /// <summary>
            /// Null when the communicator reported no error for the disconnect; the disconnect
            /// handler checks for this before logging.
            /// </summary>
            public Exception Error { get; private set; }
        }

        public class PinRequestEventArgs : EventArgs
        {
            public PinRequestEventArgs()
            {

            }
        }

        public class DeviceMessageSentEventArgs : EventArgs
        {
            public DeviceMessageSentEventArgs(SparkDevice d, ClientMessage m, Exception e)
            {
                Device = d;
                Message = m;
                Error = e;
            }

            public SparkDevice Device { get; private set; }
            public ClientMessage Message { get; private set; }
            public Exception Error { get; private set; }
        }

        /// <summary>
        /// Message is never null here, because null messages are dropped before these arguments are
        /// built.
        /// </summary>
        public class DeviceMessageReceivedEventArgs : EventArgs
        {
            public DeviceMessageReceivedEventArgs(SparkDevice d, ServerMessage m, Exception e)
            {
                Device = d;
                Message = m;
                Error = e;
            }

            public SparkDevice Device { get; private set; }
            public ServerMessage Message { get; private set; }
            public Exception Error { get; private set; }
        }

        /// <summary>
        /// All of these events are raised with a null sender, so handlers must take the device from
        /// the event arguments or from ConnectedDevice.
        /// </summary>
        public static event EventHandler<DeviceConnectedEventArgs> DeviceConnected;
        public static event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
        public static event EventHandler<DeviceMessageSentEventArgs> DeviceMessageSent;
        public static event EventHandler<DeviceMessageReceivedEventArgs> DeviceMessageReceived;
        public static event EventHandler<PinRequestEventArgs> PinRequested;
        public static event EventHandler<EventArgs> AppExitRequested;
        public static MainView MainView;

        /// <summary>
        /// Starts as SIMULATED, so a communicator must be registered under that type before
        /// CurrentCommunicator is read; otherwise the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public static Defines.InterfaceType CurrentCommunicatorInterface { get; private set; } = Defines.InterfaceType.SIMULATED;
        public static DeviceCommunicator CurrentCommunicator { get => Communicators[CurrentCommunicatorInterface]; }
        /// <summary>
        /// ConnectedDevice returns this only while the Avalonia designer is rendering, so previews
        /// have a device without any communicator.
        /// </summary>
        private static SparkDevice PreviewDevice = new ElreToDemoDevice();
        public static Dictionary<Defines.InterfaceType, DeviceCommunicator> Communicators = new Dictionary<Defines.InterfaceType, DeviceCommunicator>();
        /// <summary>
        /// Only switches the selection and does not connect, disconnect or touch the previous
        /// communicator. A type never passed to AddCommunicator throws NotSupportedException and
        /// leaves the current type unchanged.
        /// </summary>
        public static DeviceCommunicator SetCurrentCommunicator(Defines.InterfaceType t)
        {
            if (!Communicators.ContainsKey(t))
            { throw new NotSupportedException("Invalid interface"); }

            CurrentCommunicatorInterface = t;

            return AppState.CurrentCommunicator;
        }

        public static SparkDevice ConnectedDevice
        {
            get
            {
                // Design.IsDesignMode is true inside the XAML previewer, so the previewer never
                // reaches the communicator lookup.
                if (Design.IsDesignMode)
                {
                    return PreviewDevice;
                }
                else
                {
                    // Yields null when nothing is connected or the connected device is not a
                    // SparkDevice; the handlers below treat null as no device.
                    return CurrentCommunicator.ConnectedDevice as SparkDevice;
                }
            }
        }

        /// <summary>
        /// Register new communicator instance
        /// </summary>
        /// <param name="type"></param>
        /// <param name="c"></param>
        public static void AddCommunicator(Defines.InterfaceType type, DeviceCommunicator c)
        {
            // Re-registering a type replaces the dictionary entry, but the earlier instance keeps
            // its event subscriptions. Adding the same instance twice subscribes its handlers
            // twice, so each of its events is handled twice.
            Communicators[type] = c;
            c.ConnectionChanged += ConnectedDeviceManager_ConnectionChanged;
            c.MessageSent += DeviceCommunicator_MessageSent;
            c.MessageReceived += ConnectedDeviceManager_MessageReceived;
        }

        /// <summary>
        /// Shared by all communicators, so it reads CurrentCommunicator rather than sender. States
        /// other than CONNECTED and DISCONNECTED are ignored.
        /// </summary>
        private static void ConnectedDeviceManager_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (e.NewState == ConnectionState.CONNECTED)
            {
                SparkDevice Device = CurrentCommunicator.ConnectedDevice as SparkDevice;

                // DeviceConnected waits until this processor completes, so subscribers only see a
                // device whose startup commands went through.
                SendStartupCommandProcessor s = new SendStartupCommandProcessor();
                s.CommandCompleted += Startup_CommandCompleted;
                s.Start();
            }
            else if (e.NewState == ConnectionState.DISCONNECTED)
            {
                // Raised before the error is inspected, so subscribers are notified even when the
                // error is kept out of analytics.
                DeviceDisconnected?.Invoke(null, new DeviceDisconnectedEventArgs(e.Error));

                if (e.Error != null)
                {
                    // Only exceptions other than DeviceConnectionException reach
                    // Analytics.LogError.
                    if (e.Error is DeviceConnectionException)
                    {
                        // Ignore if Spark not found
                    }
                    else
                    {
                        Analytics.LogError(e.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Last step of the connect path. A startup error is handed to DisconnectFromDevice on the
        /// current communicator, so DeviceConnected is never raised for a failed startup.
        /// </summary>
        private static void Startup_CommandCompleted(object sender, SendStartupCommandProcessor.CommandCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                CurrentCommunicator.DisconnectFromDevice(e.Error);
            }
            else
            {
                SparkDevice Device = ConnectedDevice;

                // A missing device after a successful startup is treated like a startup failure,
                // instead of raising DeviceConnected with null.
                if (Device == null)
                {
                    CurrentCommunicator.DisconnectFromDevice(new InvalidOperationException("Connected device is not available after startup."));
                    return;
                }

                // Subscribers run before the engine view-model is cleared and reconfigured below.
                DeviceConnected?.Invoke(null, new DeviceConnectedEventArgs(Device));

                var engine = App.ENGINE_VIEWMODEL;
                engine.Clear();

                engine.SetTimingRange(Device.State.StaticTimingAngle);

                // Stays 0 when the device has no current timing map, so SetLimiter is still
                // called, with 0.
                uint rpmLimit = 0;
                var timingMap = Device.State.GetCurrentMap(MapType.MAP_TIMING);
                if (timingMap != null)
                {
                    rpmLimit = (timingMap as TimingMap).RpmLimit;
                }
                engine.SetLimiter(rpmLimit);
            }
        }

        /// <summary>
        /// Messages sent while ConnectedDevice is null are neither logged nor forwarded.
        /// </summary>
        private static void DeviceCommunicator_MessageSent(object sender, MessageSentEventArgs e)
        {
            SparkDevice Device = ConnectedDevice;
            if (Device == null) { return; }

            // The delay is the send duration truncated to whole milliseconds; for example, a 12.7
            // ms send is logged as 12 ms.
            Logging.LogDebug("Sent Message '" + e.Message.GetType().ToString() + "' @ " + e.SendTimeEnd.ToString() + " with Delay " + ((int)(e.SendTimeEnd - e.SendTimeStart).TotalMilliseconds) + " ms");
            DeviceMessageSent?.Invoke(null, new DeviceMessageSentEventArgs(Device, e.Message, e.Error));
        }

        /// <summary>
        /// Routes each received message by type. Known messages update the device state or the
        /// engine view-model first. Every message that passes the two null checks is then forwarded
        /// through DeviceMessageReceived, including types with no branch.
        /// </summary>
        private static void ConnectedDeviceManager_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (e.Message == null) { return; }

            SparkDevice Device = ConnectedDevice;
            if (Device == null) { return; }

            Logging.LogDebug("Received Message '" + e.Message.GetType().ToString() + "' @ " + e.ReceiveTime.ToString());

            // Update state on some messages
            if (e.Message is PinLockMessage_PinRequest || e.Message is PinLockMessage_PinChanged)
            {
                // Both a PIN request and a PIN change mean a PIN is set; only the change message
                // carries a new locked-functions mask.
                Device.HasPinSet = true;
                if (e.Message is PinLockMessage_PinRequest)
                {
                    PinRequested?.Invoke(null, new PinRequestEventArgs());
                }
                else
                {
                    if (e.Message is PinLockMessage_PinChanged pinChangedMessage)
                    {
                        Device.LockedFunctionsMask = pinChangedMessage.LockedFunctionsMask;
                    }
                }
            }
            else if (e.Message is PinLockMessage_PinRemoved)
            {
                Device.HasPinSet = false;
            }
            else if (e.Message is DatamonitorInfoEngineStateMessage engineStateMessage)
            {
                Device.State.CurrentEngineState = engineStateMessage.State;
            }
            else if (e.Message is DatamonitorInfoBatteryStateMessage batteryStateMessage)
            {
                // The setter runs only when the reported state differs, so a repeated identical
                // report does not reassign it.
                if (Device.State.CurrentBatteryState != batteryStateMessage.State)
                {
                    Device.State.CurrentBatteryState = batteryStateMessage.State;
                }
            }
            else if (e.Message is DatamonitorInfoRpmTimingMessage rpmTimingMessage)
            {
                // The view-model update is posted to the Avalonia UI thread instead of running on
                // the thread that raised the message event, so it may run after
                // DeviceMessageReceived fires.
                Dispatcher.UIThread.InvokeAsync(() => { 
                    App.ENGINE_VIEWMODEL.AddData((uint)rpmTimingMessage.Rpm, rpmTimingMessage.TimingAngle); 
                });
            }
            else if (e.Message is DatamonitorInfoRevLimiterMessage revLimiterMessage)
            {
                Device.State.RevLimiterState = revLimiterMessage.State;
            }
            else if (e.Message is DatamonitorInfoInputSignalErrorMessage)
            {
                // The counters are read, incremented and written back through the property. If
                // CountersStatistics is a value type, incrementing only the local copy would leave
                // the device state unchanged.
                CountersStatistics Counters = Device.State.CurrentCounters;
                Counters.SignalErrors++;
                Device.State.CurrentCounters = Counters;
            }
            else if (e.Message is DatamonitorInfoOutputTimeoutMessage)
            {
                CountersStatistics Counters = Device.State.CurrentCounters;
                Counters.OutputTimeout++;
                Device.State.CurrentCounters = Counters;
            }
            else if (e.Message is DatamonitorInfoMapChangeMessage mapChangeMessage)
            {
                // Only the timing map slot is switched. The limiter follows when the new id
                // resolves to a TimingMap; otherwise the old limit stays.
                Device.State.CurrentMapIds[MapType.MAP_TIMING] = mapChangeMessage.MapId;
                if (Device.State.GetCurrentMap(MapType.MAP_TIMING) is TimingMap map)
                {
                    App.ENGINE_VIEWMODEL.SetLimiter(map.RpmLimit);
                }
            }
            else if (e.Message is DatamonitorStateMessage datamonitorStateMessage)
            {
                if (Device.State.CurrentDatamonitorState != datamonitorStateMessage.State)
                {
                    Device.State.CurrentDatamonitorState = datamonitorStateMessage.State;
                }
            }
            else if (e.Message is PinLockMessage_PinWrong ||
                     e.Message is DeleteMapsMessage_Done ||
                     e.Message is LoadMapMessage_Done ||
                     e.Message is LoadMapMessage_Error ||
                     e.Message is ChangeFixedAdvanceMessage_Done)
            {
                // Handled by command processors
            }
            else if (e.Message is SensorBoxStatusMessage sensorBoxStatusMessage)
            {
                // Knocks is not set in this initializer, so it keeps whatever SensorsStatistics
                // gives it by default.
                Device.State.SensorBoxConnected = sensorBoxStatusMessage.Connected;
                
                Device.State.CurrentSensors = new SensorsStatistics()
                {
                    BoardVin = sensorBoxStatusMessage.BoardVin,
                    Tps = sensorBoxStatusMessage.Tps,
                    DcCurrent = sensorBoxStatusMessage.DcCurrent,
                    Thermocouple = sensorBoxStatusMessage.Thermocouple,
                    AirTemperature = sensorBoxStatusMessage.AirTemperature,
                    AirPressure = sensorBoxStatusMessage.AirPressure
                };
            }
            else if (e.Message is SensorsMessage sensorsMessage)
            {
                // Legacy control units don't send sensor box messages, so derive the state here
                Device.State.SensorBoxConnected = Device.ModelType == SparkDevice.SparkModelType.TALMELIA_ELRETO_LEGACY;

                // Unlike the sensor-box branch, this one copies Knocks. The whole statistics
                // object is replaced on each message.
                Device.State.CurrentSensors = new SensorsStatistics()
                {
                    BoardVin = sensorsMessage.BoardVin,
                    Tps = sensorsMessage.Tps,
                    DcCurrent = sensorsMessage.DcCurrent,
                    Thermocouple = sensorsMessage.Thermocouple,
                    Knocks = sensorsMessage.Knocks,
                    AirTemperature = sensorsMessage.AirTemperature,
                    AirPressure = sensorsMessage.AirPressure
                };
            }

            // Reached from every branch, including the one whose messages are handled by command
            // processors.
            DeviceMessageReceived?.Invoke(null, new DeviceMessageReceivedEventArgs(Device, e.Message, e.Error));
        }

        internal static void OnExiting()
        {
            // Raised with both sender and arguments null, so handlers must not dereference e.
            AppExitRequested?.Invoke(null, null);
        }
    }
}
