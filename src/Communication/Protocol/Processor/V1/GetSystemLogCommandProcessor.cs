/*
 * Runs a system-log download by sending the request and tracking the start and stop messages on
 * the device state. A start message marks the download as running and empties SystemLog; a stop
 * message marks it stopped and completes the command with no result. Messages between start and
 * stop are not handled here.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;
using System;
using System.Collections.Concurrent;

#pragma warning disable CS8618, CS8625, CS8602

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class GetSystemLogCommandProcessor: CommandProcessor<CommandResultData>
    {
        /// <summary>
        /// Uses the infinite timeout so that a long download is not cut off by the base timer.
        /// </summary>
        public GetSystemLogCommandProcessor() : base(COMMAND_TIMEOUT_INFINITE, false)
        {

        }

        protected override void Process()
        {
            ClientApi.Send(new GetSystemLogMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is SystemLogDownloadMessage_Started)
            {
                state.CurrentSystemLogDownloadState = LogDownloadState.RUNNING;
                // Emptied at start so that text from an earlier download is not kept.
                state.SystemLog = String.Empty;
            } else if (m is SystemLogDownloadMessage_Stopped)
            {
                state.CurrentSystemLogDownloadState = LogDownloadState.STOPPED;

                SendResultAndComplete();
               
            }

        }
    }
}
