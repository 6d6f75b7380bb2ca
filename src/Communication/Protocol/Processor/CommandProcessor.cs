/*
 * Base class for one request/response exchange with the connected device. Start subscribes to the
 * app-wide message-sent and message-received events, arms a timeout, and calls the subclass's
 * Process to send the first message. Each received message restarts the timeout and goes to
 * OnMessageReceived, or to OnPinRequestMessage for a PIN request; there the subclass replies or
 * finishes by calling SendResultAndComplete. Completion can come from a result, a send or receive
 * error, an exception in Process, Cancel or the final timeout, and in each case CommandCompleted
 * is raised once and the handlers are detached. The completed flag, guarded by completionLock, is
 * shared between the message thread and the timer thread.
 */
using System;
using System.Timers;
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using SparkLibrary.NET;

namespace TalmeLia.Communication.Protocol.Processor
{
    public abstract class CommandProcessor<T> where T : CommandResultData
    {
        /// <summary>
        /// When false, no timer is ever created or stopped, so commands wait for replies without a
        /// time limit.
        /// </summary>
        protected static readonly bool USE_TIMER            = true;
        protected static readonly int COMMAND_TIMEOUT_SHORT = 5_000;
        protected static readonly int COMMAND_TIMEOUT_LONG  = 10_000;
        /// <summary>
        /// A timeout equal to this value makes StartTimeoutTimer skip creating a timer, so only a
        /// reply, an error or Cancel can end the command.
        /// </summary>
        protected static readonly int COMMAND_TIMEOUT_INFINITE = 0;
        /// <summary>
        /// Number of extra attempts after a timeout: with 1, a command that retries is processed at
        /// most twice before it completes with a TimeoutException.
        /// </summary>
        protected static readonly int COMMAND_RETRIES_MAX = 1;

        private readonly bool retryOnTimeout;
        private int retryCount;
        /// <summary>
        /// Set once the command has finished. Both the timer callback and the completion path read
        /// and write it under completionLock.
        /// </summary>
        private bool completed;
        private readonly object completionLock = new();
        private Timer timeoutTimer;
        /// <summary>
        /// Interval in milliseconds, passed straight to System.Timers.Timer.
        /// </summary>
        protected int commandTimeout;


        /// <summary>
        /// Subclasses raise this with the fraction of work done; the map-creation commands report
        /// values from 0 up to 1.
        /// </summary>
        public event EventHandler<double> CommandProgressed;
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        public class CommandCompletedEventArgs : EventArgs
        {
            public CommandProcessor<T> Sender;
            /// <summary>
            /// Set when the command failed; in that case every completion path here leaves Result
            /// null.
            /// </summary>
            public Exception Error;
            public T Result;
        }

        public class CommandProgressedEventArgs : EventArgs
        {
            public double Value;
        }

        protected CommandProcessor() : this(COMMAND_TIMEOUT_SHORT, true)
        {
        }

        protected CommandProcessor(int timeout) : this(timeout, true)
        {
        }

        /// <summary>
        /// With retryOnTimeout false, the first timeout ends the command.
        /// </summary>
        protected CommandProcessor(int timeout, bool retryOnTimeout)
        {
            this.commandTimeout = timeout;
            this.retryOnTimeout = retryOnTimeout;
        }

        public void Start()
        {
            // The handlers are attached before Process runs, so a reply that arrives right after
            // the first send is not missed.
            AppState.DeviceMessageSent += AppState_DeviceMessageSent;
            AppState.DeviceMessageReceived += AppState_DeviceMessageReceived;

            // Resetting these lets the same instance be started again after it has completed.
            retryCount = 0;
            completed = false;

            StartTimeoutTimer();

            try
            {
                Process();
            }
            catch(Exception e)
            {
                // An exception thrown while sending the first message becomes the command's error
                // instead of leaving Start.
                SendResultAndComplete(null, e);
            }
        }

        public void Cancel()
        {
            // Calling Cancel after completion still cancels the device operation, but
            // SendResultAndComplete then raises no second CommandCompleted.
            ClientApi.CancelCurrentOperation();
            SendResultAndComplete(null, new CommandCancelledException());
        }

        protected void StartTimeoutTimer()
        {
            if (!USE_TIMER) return;

            // Any earlier timer is stopped before a new one replaces it, so only the newest timer
            // can fire OnTimeout.
            timeoutTimer?.Stop();
            if (this.commandTimeout != COMMAND_TIMEOUT_INFINITE)
            {
                timeoutTimer = new Timer(commandTimeout);
                timeoutTimer.Elapsed += OnTimeout;
                // With AutoReset false the timer fires once per start; OnTimeout and the message
                // handler restart it explicitly.
                timeoutTimer.AutoReset = false;
                timeoutTimer.Enabled = true;
                timeoutTimer.Start();
            }
        }

        protected void SendProgress(double v)
        {
            CommandProgressed?.Invoke(this, v);
        }

        protected virtual void OnTimeout(Object sender, ElapsedEventArgs e)
        {
            // The final reply may complete the command on the message thread while the timer
            // fires: the lock keeps the two apart, and a completed command neither retries nor
            // completes again.
            lock (completionLock)
            {
                if (completed) return;
                // Handler timeout
                string msgTimeout = "Timeout while processing " + this.GetType().Name;
                Logging.LogError(msgTimeout);
                ClientApi.CancelCurrentOperation();

                // Example: with retryOnTimeout true, the first timeout sets retryCount to 1 and
                // runs Process again. A second timeout fails the 1 < 1 test and completes the
                // command with a TimeoutException.
                if (retryOnTimeout && retryCount < COMMAND_RETRIES_MAX)
                {
                    retryCount++;
                    Logging.LogWarning("Will retry, tentantive " + retryCount + "...");
                    // Keep interface listeners
                    timeoutTimer.Start();
                    // Retry processing
                    Process();
                }
                else
                {
                    completed = true;
                    CommandCompleted?.Invoke(this, new CommandCompletedEventArgs
                    {
                        Sender = this,
                        Error = new TimeoutException(msgTimeout)
                    });
                    UnsubscribeFromMessages();
                }
            }
        }

        private void AppState_DeviceMessageSent(Object sender, AppState.DeviceMessageSentEventArgs e)
        {
            // A failed send ends the command at once with that error; successful sends are
            // ignored.
            if (e.Error != null)
            {
                SendResultAndComplete(null, e.Error);
                return;
            }
        }

        private void AppState_DeviceMessageReceived(Object sender, AppState.DeviceMessageReceivedEventArgs e)
        {
            if (USE_TIMER)
            {
                // Stop followed by Start restarts the countdown. The timeout therefore limits the
                // silence between device messages rather than the whole command. This also re-arms
                // a timer that was stopped for a PIN request.
                timeoutTimer?.Stop();
                timeoutTimer?.Start();
            }

            if (e.Error != null)
            {
                // Error happened
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, e.Error);
                return;
            }

            // Message based handling
            if (e.Message is PinLockMessage_PinRequest pinRequest)
            {
                // Stop timer to wait user input indefinitely
                if (USE_TIMER)
                {
                    timeoutTimer?.Stop();
                }
                // The timer stays stopped until the next received message restarts it at the top
                // of this handler.
                OnPinRequestMessage(pinRequest);
            }
            else if (e.Message is PinLockMessage_PinWrong)
            {
                // Stop timer to wait user input indefinitely
                if (USE_TIMER)
                {
                    timeoutTimer?.Stop();
                }
                OnMessageReceived(e.Device, e.Message);
            }
            else
            {
                OnMessageReceived(e.Device, e.Message);
            }
        }

        protected abstract void OnMessageReceived(SparkDevice d, ServerMessage m);

        protected abstract void Process();

        protected virtual void OnPinRequestMessage(PinLockMessage_PinRequest m)
        {
        }

        /// <summary>
        /// Single exit path: stops the timer and detaches handlers before raising CommandCompleted,
        /// so listeners do not get further messages. A command completes once; later calls do
        /// nothing.
        /// </summary>
        protected void SendResultAndComplete(T result = null, Exception exception = null)
        {
            lock (completionLock)
            {
                if (completed) return;
                completed = true;
            }
            if (USE_TIMER)
            {
                timeoutTimer?.Stop();
            }
            UnsubscribeFromMessages();
            CommandCompleted?.Invoke(this, new CommandCompletedEventArgs() { Sender = this, Result = result, Error = exception});
        }

        /// <summary>
        /// Removing a handler that is not attached has no effect, so repeated calls do nothing. An
        /// override must still detach these two handlers, or later messages keep reaching this
        /// instance.
        /// </summary>
        protected virtual void UnsubscribeFromMessages()
        {
            AppState.DeviceMessageSent -= AppState_DeviceMessageSent;
            AppState.DeviceMessageReceived -= AppState_DeviceMessageReceived;
        }
    }
}
