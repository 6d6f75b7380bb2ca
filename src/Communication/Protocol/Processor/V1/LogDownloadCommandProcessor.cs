/*
 * Downloads engine logs from the device and, when a database was given, stores each log as a
 * session with its records. Process saves the communicator's message terminator and sends the
 * request. The start message switches the terminator to the logger symbol and resets the device
 * state's temporary item stack. Each session-done message moves the stacked items into
 * sessionQueue and reports progress. The stop message restores the terminator, turns every queued
 * session into parallel column arrays, writes them and completes with the session count.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Data;
using TalmeLia.Data.Entities;
using TalmeLia.Models;
using TalmeLia.Models.State;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS0414, CS8602, CS8618

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class LogDownloadCommandProcessor: CommandProcessor<LogDownloadCommandProcessor.LogDownloadCommandResultData>
    {
        public class LogDownloadCommandResultData: CommandResultData
        {
            public int LogsCount { get; internal set; }
        }

        /// <summary>
        /// Optional; when null, sessions are still parsed and counted but nothing is stored.
        /// </summary>
        private BaseSparkDb localStorage;
        private List<LogDownloadSessionMessage> sessionQueue;
        private LogDownloadCommandResultData result;

        /// <summary>
        /// The terminator in use before the download; saved in Process and put back only by the
        /// stop message.
        /// </summary>
        byte[] PreviousTerminator;
        /// <summary>
        /// The total log count announced by the start message; 0 turns progress reports off.
        /// </summary>
        uint ExpectedLogsCount = 0;

        /// <summary>
        /// Infinite timeout, since a download spans many sessions of unknown length.
        /// </summary>
        public LogDownloadCommandProcessor(BaseSparkDb localStorage = null) : base(COMMAND_TIMEOUT_INFINITE)
        {
            this.localStorage = localStorage;
        }

        protected override void Process()
        {
            // Must be captured before the start message switches the terminator, or the logger
            // symbol would be saved and later restored instead.
            PreviousTerminator = AppState.CurrentCommunicator.Params.MessageTerminator;
            sessionQueue = new List<LogDownloadSessionMessage>();
            result = new LogDownloadCommandResultData() { LogsCount = 0 };
            ClientApi.Send(new DownloadLogMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is LogDownloadMessage_Started)
            {
                LogDownloadMessage_Started msg = (LogDownloadMessage_Started)m;

                ExpectedLogsCount = msg.LogsCount;

                // From here on, incoming data is split at the logger symbol instead of the normal
                // terminator.
                AppState.CurrentCommunicator.Params.MessageTerminator = new byte[] { (byte)TalmeLiaMessageParser.PROTOCOL_TERMINATION_SYMBOL_LOGGER };
                state.CurrentLogDownloadState = LogDownloadState.RUNNING;
                state.TempLogDownloadItems = new ConcurrentStack<LogDownloadMessage_Data>();
                state.TempLogDownloadFormat = 0;
            } else if (m is LogDownloadMessage_SessionDone)
            {
                // The stack enumerates newest first, so it is reversed to keep the items in arrival
                // order, and cleared so the next session holds only its own items.
                List<LogDownloadMessage_Data> items = new List<LogDownloadMessage_Data>(state.TempLogDownloadItems.Reverse());
                state.TempLogDownloadItems.Clear();

                // Sessions with no items are dropped and count toward neither progress nor
                // LogsCount.
                if (items.Count > 0)
                {
                    LogDownloadSessionMessage queueMsg = new LogDownloadSessionMessage(items, null);
                    sessionQueue.Add(queueMsg);

                    if (ExpectedLogsCount > 0)
                    {
                        // Progress is the fraction of sessions received; for example, 3 of 12
                        // gives 0.25. It can pass 1 if more sessions arrive than were announced.
                        SendProgress((double)sessionQueue.Count / ExpectedLogsCount);
                    }

                }
            } else if (m is LogDownloadMessage_Stopped)
            {
                AppState.CurrentCommunicator.Params.MessageTerminator = PreviousTerminator;
                state.CurrentLogDownloadState = LogDownloadState.STOPPED;
                state.TempLogDownloadItems.Clear();

                foreach (LogDownloadSessionMessage msg in sessionQueue)
                {
                    string? logName = null;

                    // The last log-name item in the session wins; without one, the session is
                    // stored with a null name.
                    LogDownloadMessage_Data? logNameItem = msg.Items.LastOrDefault(d => d is LogDownloadMessage_LogName);
                    if (logNameItem != null)
                    {
                        logName = ((LogDownloadMessage_LogName)logNameItem).Name;
                    }


                    // Arrays are sized by the engine-info items only, since only those become
                    // records; map-loaded and name items fill no row.
                    List<LogDownloadMessage_Data> logItems = msg.Items.Where(d => d is LogDownloadMessage_EngineInfo).ToList();
                    int[] recordIndexes = new int[logItems.Count];
                    long[] miliseconds = new long[logItems.Count];
                    int[] rpms = new int[logItems.Count];
                    decimal[] timingAngles = new decimal[logItems.Count];
                    int?[] mapIds = new int?[logItems.Count];
                    float?[] boardVins = new float?[logItems.Count];
                    uint?[] sensorTpss = new uint?[logItems.Count];
                    uint?[] dcMotorPositions = new uint?[logItems.Count];
                    uint?[] sensorThermocouples = new uint?[logItems.Count];
                    uint?[] gearVolts = new uint?[logItems.Count];
                    uint?[] knocksCount = new uint?[logItems.Count];
                    int?[] sensorEngineTemperatures = new int?[logItems.Count];
                    float?[] sensorAirPressures = new float?[logItems.Count];
                    float?[] sensorLambdas = new float?[logItems.Count];

                    // Each record takes the id of the latest map-loaded item before it, or null if
                    // none has come yet. For example, MapLoaded 2, Info, Info, MapLoaded 5, Info
                    // gives map ids 2, 2 and 5.
                    int? lastMapId = null;
                    int idx = 0;
                    for (int i = 0; i < msg.Items.Count; i++)
                    {
                        LogDownloadMessage_Data item = msg.Items[i];
                        if (item is LogDownloadMessage_MapLoaded mapLoaded)
                        {
                            lastMapId = mapLoaded.MapId;
                        } else if (item is LogDownloadMessage_EngineInfo engInfo)
                        {
                            // Indexes start at 1 and count engine-info items only, so they stay
                            // contiguous whatever other items are interleaved.
                            recordIndexes[idx] = idx + 1;
                            miliseconds[idx] = engInfo.Millisecond;
                            rpms[idx] = engInfo.RPM;
                            timingAngles[idx] = engInfo.TimingAngle;
                            mapIds[idx] = lastMapId;
                            boardVins[idx] = engInfo.BoardVin;
                            sensorTpss[idx] = engInfo.SensorTps;
                            dcMotorPositions[idx] = engInfo.DcMotorPosition;
                            sensorThermocouples[idx] = engInfo.SensorThermocouple;
                            gearVolts[idx] = engInfo.GearVolt;
                            sensorEngineTemperatures[idx] = engInfo.SensorEngineTemperature;
                            sensorAirPressures[idx] = engInfo.SensorAirPressure;
                            sensorLambdas[idx] = engInfo.SensorLambda;
                            knocksCount[idx] = engInfo.KnocksCount;

                            idx++;
                        }
                    }

                    if (this.localStorage != null)
                    {
                        // Each session is stamped with the current time at storage, not a time
                        // taken from the log.
                        EngineLogSession storedSession = this.localStorage.AddEmptyLogSession(DateTime.Now, dev, logName);

                        localStorage.AddLogSessionItems(
                            storedSession,
                            recordIndexes,
                            miliseconds,
                            rpms,
                            timingAngles,
                            mapIds,
                            boardVins,
                            sensorTpss,
                            dcMotorPositions,
                            sensorThermocouples,
                            gearVolts,
                            sensorEngineTemperatures,
                            sensorAirPressures,
                            sensorLambdas,
                            knocksCount
                        );
                    }


                }

                // Counts the queued non-empty sessions, whether or not they were stored.
                result.LogsCount = sessionQueue.Count;
                SendResultAndComplete(result);
               

            }

        }

        public class LogDownloadCompletedMessage
        {

        }

        /// <summary>
        /// One session's items, kept in arrival order; Error is given null where instances are
        /// created.
        /// </summary>
        private class LogDownloadSessionMessage
        {
            public List<LogDownloadMessage_Data> Items;
            public Exception Error;


            public LogDownloadSessionMessage(List<LogDownloadMessage_Data> items, Exception error)
            {
                Items = items;
                Error = error;
            }
        }



    }


}
