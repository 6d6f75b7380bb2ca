/*
 * Holds the device's counter values, parsed from a field array where the first three counters are
 * required and the last two are read only when present. A second constructor builds the same
 * message from plain values. CountersResetMessage_Done carries no data and only signals that a
 * reset finished.
 */
using System;

using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    /// <summary>
    /// Received from the device, when the counters are updated
    /// </summary>
    public class CountersMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public int TemperatureAlarms { get; }

        public int OutputTimeout { get; }

        public int StartupTimes { get; }

        public float RunTime { get; }

        public int MaxRpm { get; }

        public CountersMessage(string[] p)
        {
            TemperatureAlarms = Int32.Parse(p[0]);
            OutputTimeout = Int32.Parse(p[1]);
            StartupTimes = Int32.Parse(p[2]);
            // Run time and max RPM are optional: with only three fields, e.g. {"2","0","15"}, both
            // stay at their default of 0.
            if (p.Length >= 4)
            {
                RunTime = Single.Parse(p[3], App.FLOAT_FORMAT_2);
            }
            if (p.Length >= 5)
            {
                MaxRpm = Int32.Parse(p[4]);
            }

        }

        public CountersMessage(int tempAlarms, int outputTimeout, int startupTimes, float runTime, int maxRpm)
        {
            TemperatureAlarms = tempAlarms;
            OutputTimeout = outputTimeout;
            StartupTimes = startupTimes;
            RunTime = runTime;
            MaxRpm = maxRpm;
        }
    }

    /// <summary>
    /// Received from the device, when counters are reset
    /// </summary>
    public class CountersResetMessage_Done : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public CountersResetMessage_Done() : base() { }
    }
}
