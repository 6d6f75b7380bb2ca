/*
 * Reads the usage counters from the device. Process creates a fresh result holder and sends the
 * request. The counters reply is converted into a CountersStatistics that replaces the device's
 * cached counters, and that object is returned as the command result.
 */
using System;
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class GetCountersCommandProcessor : CommandProcessor<GetCountersCommandProcessor.GetCountersCommandResultData>
    {
        /// <summary>
        /// Recreated on each Process call, so a retry after a timeout starts from an empty result.
        /// </summary>
        private GetCountersCommandResultData result;

        public class GetCountersCommandResultData : CommandResultData
        {
            /// <summary>
            /// The internal setter leaves this value settable only within this assembly.
            /// </summary>
            public CountersStatistics Counters { get; internal set; }
        }

        protected override void Process()
        {
            result = new GetCountersCommandResultData();

            ClientApi.Send(new GetCountersMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            if (m is CountersMessage r)
            {
                // RunTime arrives in seconds and becomes a TimeSpan. Example: 5400 becomes 1 hour
                // 30 minutes.
                CountersStatistics c = new CountersStatistics
                {
                    StartupTimes = r.StartupTimes,
                    // The unit does not report signal errors; they are counted from the datamonitor
                    // stream, so that count is kept.
                    SignalErrors = dev.State.CurrentCounters.SignalErrors,
                    TemperatureAlarms = r.TemperatureAlarms,
                    RunTime = TimeSpan.FromSeconds(r.RunTime),
                    OutputTimeout = r.OutputTimeout,
                    MaxRpm = r.MaxRpm
                };
                this.result.Counters = c;
                // The cache and the result share the same CountersStatistics instance.
                dev.State.CurrentCounters = this.result.Counters;
                SendResultAndComplete(result);
            }
        }
    }
}
