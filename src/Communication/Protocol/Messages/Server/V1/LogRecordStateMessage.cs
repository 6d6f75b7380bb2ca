/*
 * Turns a numeric record status, plus an optional duration and count, into a LogRecordState
 * stamped with the local time of parsing.
 */
using System;

using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Exceptions;

using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogRecordStateMessage : ServerMessage
    {
        public LogRecordStateMessage(string[] p) {
            LogRecordState state = new();
            uint s = uint.Parse(p[0]);
            // Status codes map as follows: 0 or 3 mean stopped, 1 or 2 mean running, and 9 means
            // stopped with HasError set; any other code, such as 4, throws ProtocolException.
            if (s == 0 || s == 3) {
                state.IsRunning = false;
            } else if (s == 1 || s == 2) {
                state.IsRunning = true;
            } else if (s == 9) {
                state.IsRunning = false;
                state.HasError = true;
            } else {
                throw new ProtocolException("Invalid LogRecord state");
            }
            if (p.Length > 1) {
                // Field 1 is a millisecond count, so "90000" becomes a 90-second TimeSpan.
                state.LatestRunDuration = TimeSpan.FromMilliseconds(ulong.Parse(p[1]));
            }
            if (p.Length > 2) {
                state.LogsCount = uint.Parse(p[2]);
            }
            state.StateUpdateTime = DateTime.Now;
            State = state;
        }
        public LogRecordStateMessage(LogRecordState state) {
            State = state;
        }

        public LogRecordState State { get; }
    }
}
