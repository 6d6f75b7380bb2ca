// Stand-in for the ConnectedDevice.NET library (not served by any registry): the link to the
// in-process demo unit. The unit itself is the ControlUnit stand-in; this class hands it what the
// program writes and delivers what it sends back, later and in order, the way a real link would.
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using ConnectedDevice.NET.Models;
using ControlUnit;

namespace ConnectedDevice.NET.Communication
{
    public class SimulatedCommunicator : DeviceCommunicator
    {
        /// <summary>The least time between the unit sending something and the program receiving it.</summary>
        private const int REPLY_DELAY_MS = 5;

        // One unit for the communicator's lifetime, so its state survives reconnects.
        private readonly ControlUnitStandIn unit = new ControlUnitStandIn();
        private readonly BlockingCollection<(string Text, long Due, int Link)> outbox = new BlockingCollection<(string, long, int)>();
        // Counts link openings and closings: what a unit sent on an earlier link is dropped.
        private int link;

        public SimulatedCommunicator(DeviceCommunicatorParams p) : base(p)
        {
            unit.Output += text => outbox.Add((text, Environment.TickCount64 + REPLY_DELAY_MS, Volatile.Read(ref link)));
            new Thread(Deliver) { IsBackground = true, Name = "SimulatedCommunicator worker" }.Start();
        }

        protected override Task OpenLink(RemoteDevice device)
        {
            Interlocked.Increment(ref link);
            unit.Start();
            return Task.CompletedTask;
        }

        protected override Task CloseLink()
        {
            Interlocked.Increment(ref link);
            unit.Stop();
            return Task.CompletedTask;
        }

        protected override Task WriteData(byte[] data)
        {
            unit.Receive(Encoding.ASCII.GetString(data));
            return Task.CompletedTask;
        }

        /// <summary>The one worker: hands each piece the unit sent to the base, in order, never inside WriteData.</summary>
        private void Deliver()
        {
            foreach (var (text, due, from) in outbox.GetConsumingEnumerable())
            {
                long wait = due - Environment.TickCount64;
                if (wait > 0) { Thread.Sleep((int)wait); }
                if (from != Volatile.Read(ref link) || GetConnectionState() != ConnectionState.CONNECTED) { continue; }
                try
                {
                    HandleReceivedData(Encoding.UTF8.GetBytes(text));
                }
                catch (Exception e)
                {
                    // A handler that throws must not end the worker, or the link would go silent.
                    System.Diagnostics.Debug.WriteLine("SimulatedCommunicator: " + e);
                }
            }
        }
    }
}
