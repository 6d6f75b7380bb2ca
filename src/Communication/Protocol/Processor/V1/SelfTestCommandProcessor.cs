/*
 * Runs a device self-test as a chain of requests and replies. Diagnostics are fetched first, and
 * their arrival starts the built-in test. The end of the test starts a system log download, and
 * the download's stop completes the command with one result object. TestedItems, Diagnostics and
 * results are filled across these replies and combined only at the end. Diagnostics and each
 * tested item are also raised through TestMessageReceived as they arrive, so listeners see
 * progress before completion.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;
using TalmeLia.Models.State;
using System.Collections.Generic;
using System;
using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SelfTestCommandProcessor : CommandProcessor<SelfTestCommandProcessor.SelfTestCommandProcessorResultData>
    {
        public SelfTestCommandProcessor() : base(30000, false)
        {
        }

        public class SelfTestCommandProcessorResultData : CommandResultData
        {
            public int ResultCode { get; internal set; }
            public List<SelfTestMessage_Item> Messages { get; internal set; } = [];
            public DiagnosticsMessage Diagnostics { get; internal set; }
            public string SystemLog { get; internal set; } = string.Empty;
        }

        public class TestMessageReceivedEventArgs : EventArgs
        {
            public ServerMessage Item;
        }

        public event EventHandler<TestMessageReceivedEventArgs> TestMessageReceived;

        /// <summary>
        /// Items collected between the test's start and end messages. The list is reset both in
        /// Process and when the device reports that the test started.
        /// </summary>
        private List<SelfTestMessage_Item> TestedItems;
        private DiagnosticsMessage Diagnostics;
        private SelfTestCommandProcessorResultData results;

        protected override void Process()
        {
            // Fresh containers for each run keep the items and results of an earlier run out of
            // this one.
            TestedItems = new List<SelfTestMessage_Item>();
            results = new SelfTestCommandProcessorResultData();

            ClientApi.Send(new GetDiagnosticsMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState deviceState = dev.State;

            if (m is DiagnosticsMessage diags)
            {
                Diagnostics = diags;
                TestMessageReceived?.Invoke(this, new TestMessageReceivedEventArgs{Item=diags});
                ClientApi.Send(new ExecBistMessage());
            }
            else if (m is SelfTestMessage_Started)
            {
                deviceState.IsSelfTestRunning = true;
                TestedItems = new List<SelfTestMessage_Item>();
            }
            else if (m is SelfTestMessage_Item itm)
            {
                TestedItems.Add(itm);
                TestMessageReceived?.Invoke(this, new TestMessageReceivedEventArgs{Item=itm});
            }
            else if (m is SelfTestMessage_Ended ended)
            {
                results.ResultCode = ended.ResultCode;
                // A copy, so a later start message that replaces TestedItems cannot change the
                // finished result.
                results.Messages = new List<SelfTestMessage_Item>(TestedItems);
                results.Diagnostics = Diagnostics;
                
                ClientApi.Send(new GetSystemLogMessage());
            }
            else if (m is SystemLogDownloadMessage_Started)
            {
                deviceState.CurrentSystemLogDownloadState = LogDownloadState.RUNNING;
                // The device state's log is cleared when a download starts, so the result holds
                // only this download's text.
                deviceState.SystemLog = string.Empty;

                return;
            }
            else if (m is SystemLogDownloadMessage_Stopped)
            {
                deviceState.CurrentSystemLogDownloadState = LogDownloadState.STOPPED;
                // Whatever text the device state's SystemLog holds when the download stops is
                // copied into the result just before completion.
                results.SystemLog = new string(deviceState.SystemLog.AsSpan());

                SendResultAndComplete(results);

                return;
            }

        }
    }
}
