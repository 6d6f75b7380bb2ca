// Stand-in for the ConnectedDevice.NET library (not served by any registry): the communicator base
// that links the program to one device. A subclass moves the bytes (in-process demo unit, serial
// port); this base cuts what is received into chunks after Params.MessageTerminator, hands each chunk
// to the program's parser and raises the events the program listens to.
using System.Text;
using System.Threading;
using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Models;

namespace ConnectedDevice.NET
{
    public enum ConnectionState { DISCONNECTED, CONNECTING, CONNECTED }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionState NewState { get; set; }
        public Exception Error { get; set; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        public ClientMessage Message { get; set; }
        public Exception Error { get; set; }
        public DateTime SendTimeStart { get; set; }
        public DateTime SendTimeEnd { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public ServerMessage Message { get; set; }
        public Exception Error { get; set; }
        public DateTime ReceiveTime { get; set; }
    }

    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public RemoteDevice DiscoveredDevice { get; set; }
    }

    public class DiscoverDevicesFinishedEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }

    public class DeviceCommunicatorParams
    {
        /// <summary>Received bytes are cut after each occurrence of this sequence (a device frame ends with "}"); null or empty: each read is one chunk.</summary>
        public byte[] MessageTerminator { get; set; } = System.Text.Encoding.ASCII.GetBytes("}");
    }

    public abstract class DeviceCommunicator
    {
        private readonly object receiveLock = new object();
        private readonly List<byte> receiveBuffer = new List<byte>();
        private ConnectionState state = ConnectionState.DISCONNECTED;
        private TaskCompletionSource<ServerMessage> pendingReply;

        protected DeviceCommunicator(DeviceCommunicatorParams p)
        {
            Params = p ?? new DeviceCommunicatorParams();
        }

        public DeviceCommunicatorParams Params { get; protected set; }

        public RemoteDevice ConnectedDevice { get; protected set; }

        protected IMessageParser Parser { get; set; }

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<MessageSentEventArgs> MessageSent;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        public event EventHandler<DiscoverDevicesFinishedEventArgs> DiscoverDevicesFinished;

        public ConnectionState GetConnectionState() => state;

        /// <summary>Opens the link; CONNECTED is raised (with ConnectedDevice set) once it is open. With no
        /// parser, what is received only answers SendDataAndWait.</summary>
        public async Task ConnectToDevice(RemoteDevice device, IMessageParser parser)
        {
            if (state != ConnectionState.DISCONNECTED)
            {
                await DisconnectFromDevice();
            }
            Parser = parser;
            ConnectedDevice = device;
            state = ConnectionState.CONNECTING;
            lock (receiveLock) { receiveBuffer.Clear(); }
            try
            {
                await OpenLink(device);
            }
            catch (Exception e)
            {
                ConnectedDevice = null;
                state = ConnectionState.DISCONNECTED;
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs { NewState = ConnectionState.DISCONNECTED, Error = e });
                return;
            }
            state = ConnectionState.CONNECTED;
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs { NewState = ConnectionState.CONNECTED });
        }

        /// <summary>Closes the link; DISCONNECTED is raised with the error that caused it (null for a clean disconnect).</summary>
        public async Task DisconnectFromDevice(Exception e = null)
        {
            if (state == ConnectionState.DISCONNECTED)
            {
                return;
            }
            state = ConnectionState.DISCONNECTED;
            try
            {
                await CloseLink();
            }
            finally
            {
                ConnectedDevice = null;
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs { NewState = ConnectionState.DISCONNECTED, Error = e });
            }
        }

        public async Task SendData(ClientMessage message)
        {
            var args = new MessageSentEventArgs { Message = message, SendTimeStart = DateTime.Now };
            try
            {
                if (state != ConnectionState.CONNECTED)
                {
                    throw new Exceptions.NotConnectedException("No device connected");
                }
                await WriteData(message.Data ?? Array.Empty<byte>());
            }
            catch (Exception e)
            {
                args.Error = e;
            }
            args.SendTimeEnd = DateTime.Now;
            MessageSent?.Invoke(this, args);
        }

        /// <summary>
        /// Sends the message and returns the next chunk received after it, as a message holding its
        /// bytes (whatever the parser makes of it), or null when none comes within the timeout.
        /// </summary>
        public async Task<ServerMessage> SendDataAndWait(ClientMessage message, TimeSpan timeout, CancellationToken token)
        {
            var reply = new TaskCompletionSource<ServerMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (receiveLock) { pendingReply = reply; }
            await SendData(message);
            try
            {
                return await reply.Task.WaitAsync(timeout, token);
            }
            catch (TimeoutException)
            {
                return null;
            }
            finally
            {
                lock (receiveLock) { if (pendingReply == reply) { pendingReply = null; } }
            }
        }

        public virtual void DiscoverDevices(CancellationToken token)
        {
            DiscoverDevicesFinished?.Invoke(this, new DiscoverDevicesFinishedEventArgs { Error = new NotSupportedException("Discovery is not supported by this interface") });
        }

        protected void RaiseDeviceDiscovered(RemoteDevice d) => DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs { DiscoveredDevice = d });

        protected void RaiseDiscoverFinished(Exception e) => DiscoverDevicesFinished?.Invoke(this, new DiscoverDevicesFinishedEventArgs { Error = e });

        protected abstract Task OpenLink(RemoteDevice device);

        protected abstract Task CloseLink();

        protected abstract Task WriteData(byte[] data);

        /// <summary>
        /// Called by a subclass with the bytes it read. They are buffered and cut after each
        /// terminator; each chunk is parsed and raised as MessageReceived before the next one is cut,
        /// so a terminator changed by a handler (log download) applies to the rest.
        /// </summary>
        protected void HandleReceivedData(byte[] data)
        {
            lock (receiveLock)
            {
                receiveBuffer.AddRange(data);
                byte[] chunk;
                while ((chunk = NextChunk()) != null)
                {
                    pendingReply?.TrySetResult(new ServerMessage { Data = chunk });
                    pendingReply = null;
                    var args = new MessageReceivedEventArgs { ReceiveTime = DateTime.Now };
                    try
                    {
                        args.Message = Parser?.Parse(ConnectedDevice, chunk);
                    }
                    catch (Exception e)
                    {
                        args.Error = e;
                    }
                    MessageReceived?.Invoke(this, args);
                }
            }
        }

        private byte[] NextChunk()
        {
            var terminator = Params.MessageTerminator;
            int length = receiveBuffer.Count;
            if (terminator != null && terminator.Length > 0)
            {
                int end = IndexOf(receiveBuffer, terminator);
                length = end < 0 ? 0 : end + terminator.Length;
            }
            if (length == 0) { return null; }
            var chunk = receiveBuffer.GetRange(0, length).ToArray();
            receiveBuffer.RemoveRange(0, length);
            return chunk;
        }

        private static int IndexOf(List<byte> buffer, byte[] pattern)
        {
            for (int i = 0; i <= buffer.Count - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && buffer[i + j] == pattern[j]) { j++; }
                if (j == pattern.Length) { return i; }
            }
            return -1;
        }

    }
}
