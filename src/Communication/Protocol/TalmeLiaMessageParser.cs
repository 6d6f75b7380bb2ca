/*
 * Turns raw byte chunks received from a device into server message objects. Parse picks one of
 * three paths from the device's download state: while a system log download runs, text lines are
 * appended to the device's SystemLog; while a data logger download runs, lines become log records
 * pushed onto the device state; otherwise the chunk is read as one brace-framed frame. A frame
 * such as {1;3;0;1500} is cut out, stripped of stray characters, checked by a regex and split on
 * semicolons into API version, message id and parameters. ParseGeneric then maps these to a
 * concrete message type through nested switches for versions 1 and 2. Both download paths also
 * send any line starting with '{' through ParseGeneric to pick up the control frames around the
 * download, and return an empty message otherwise.
 */
using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Exceptions;
using ConnectedDevice.NET.Models;

using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V1;
using TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;

using SparkLibrary.NET;

using System.Text;
using System.Text.RegularExpressions;

namespace TalmeLia.Communication.Protocol
{
    /// <summary>
    /// A parser for binary TalmeLia messages
    /// </summary>
    public class TalmeLiaMessageParser : IMessageParser
    {
        /// <summary>
        /// The start character of TalmeLia messages
        /// </summary>
        public static readonly char PROTOCOL_INIT_SYMBOL = '{';

        /// <summary>
        /// The seperator for TalmeLia messages
        /// </summary>
        public static readonly char PROTOCOL_SPLIT_SYMBOL = ';';
        
        /// <summary>
        /// The termination character of TalmeLia messages
        /// </summary>
        public static readonly char PROTOCOL_TERMINATION_SYMBOL = '}';

        /// <summary>
        /// The termination character of TalmeLia data logger lines
        /// </summary>
        public static readonly char PROTOCOL_TERMINATION_SYMBOL_LOGGER = '\n';

        /// <summary>
        /// The termination character of TalmeLia self test result messages
        /// </summary>
        public static readonly char PROTOCOL_TERMINATION_SYMBOL_SELFTEST = '\n';

        /// <summary>
        /// The header symbol of TalmeLia log file data
        /// </summary>
        public static readonly char PROTOCOL_LOGFILE_HEADER_SYMBOL = '#';

        /// <summary>
        /// The prefix for all TalmeLia self tests
        /// </summary>
        public static readonly String PROTOCOL_SELFTEST_PREFIX = "[BIST]";

        /// <summary>
        /// Parse the given data to a command
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ServerMessage Parse(RemoteDevice sender, byte[] data)
        {

            //check if data is empty
            if (data.Length == 0)
            {
                // An empty chunk is rejected before any device state is read, whichever download
                // mode is active.
                throw new ProtocolException("Empty data");
            }

            // Holds whichever result the chosen path produces: a parsed message, the empty
            // placeholder ServerMessage that the download paths return when a chunk holds only
            // data lines, or null from ParseGeneric when no frame is found or the frame is not
            // recognised.
            ServerMessage msg;
            // The sender must be a SparkDevice: the as-cast yields null for any other type, and
            // the State access on the next line then throws NullReferenceException instead of a
            // ProtocolException.
            SparkDevice device = sender as SparkDevice;
            // The system log check comes first, so if both download states were RUNNING at once
            // the chunk would be treated as system log text. Routing is decided per chunk from the
            // state at the moment of the call, so a chunk arriving before a state changes to
            // RUNNING goes to ParseGeneric instead.
            if (device.State.CurrentSystemLogDownloadState == LogDownloadState.RUNNING)
            {
                msg = ParseSystemLogDownloadData(device, data);
            }
            else if (device.State.CurrentLogDownloadState == LogDownloadState.RUNNING)
            {
                // Log records are parsed line by line and stored on the device state; the returned
                // message only reports a control frame, namely Started, SessionDone or Stopped.
                msg = ParseLogDownloadData(device, data);
            }
            else
            {
                // Outside of downloads each chunk is treated as a single brace-framed frame, and
                // text before the first '{' or after the first '}' is discarded there.
                msg = ParseGeneric(device, data);
            }

            return msg;
        }

        /// <summary>
        /// Handles one chunk of a running system log download. Example: a chunk with the lines
        /// "boot ok", "vin 12.1" and "{1;95;1}" appends "boot ok" and "vin 12.1", each followed by
        /// a line feed, to SystemLog and then returns the SystemLogDownloadMessage_Stopped built
        /// from the frame.
        /// </summary>
        public ServerMessage ParseSystemLogDownloadData(SparkDevice device, byte[] data)
        {
            // Trimming the whole chunk first removes leading and trailing whitespace, so a final
            // line ending does not produce a trailing empty item; empty items between lines are
            // still skipped below.
            string dataStr = Encoding.UTF8.GetString(data).Trim();
            // Lines are split on the line feed only; a carriage return from CRLF endings stays on
            // each item and is removed by the Trim applied to each item.
            string[] items = dataStr.Split(PROTOCOL_TERMINATION_SYMBOL_SELFTEST);
            foreach (string item in items)
            {
                string itemSanitized = item.Trim();
                if (itemSanitized.Length == 0)
                {
                    continue;
                }
                
                // A line opening with '{' is taken as a control frame rather than as log text.
                if(itemSanitized[0] == PROTOCOL_INIT_SYMBOL)
                {
                    ServerMessage msg = ParseGeneric(device, itemSanitized);
                    // Only the Stopped frame is accepted while the system log download runs; any
                    // other recognised frame, and a null result from an unrecognised one, raise a
                    // ProtocolException.
                    if(!(msg is SystemLogDownloadMessage_Stopped))
                    {
                        throw new ProtocolException("Unexpected message. Expected start or end of syslog data.");
                    }
                    // Returning here ends processing of the chunk, so any lines after the Stopped
                    // frame in the same chunk are not appended to SystemLog.
                    return msg;
                }
                else
                {
                    // Each kept line is re-terminated with a single line feed, so SystemLog gets
                    // uniform line endings whether the device sent CRLF or LF. Each chunk is split
                    // on its own, so every piece of text in a chunk is appended with its own line
                    // feed.
                    device.State.SystemLog += itemSanitized+"\n";
                }
            }

            // A chunk with only log text yields an empty ServerMessage rather than null, so Parse
            // returns a non-null object with default fields while the download continues.
            return new ServerMessage { };
        }

        /// <summary>
        /// Handles one chunk of a running data logger download. Lines are told apart by their first
        /// character: '#' sets the record format, '{' is a control frame, and anything else is a
        /// record parsed by the format last stored on the device state. Because the format lives on
        /// the device state, it carries over from one chunk to the next.
        /// </summary>
        public ServerMessage ParseLogDownloadData(SparkDevice device, byte[] data)
        {
            string dataStr = Encoding.UTF8.GetString(data).Trim();
            // Split on the line feed like the system log path; each resulting line is one header,
            // control frame or record.
            string[] items = dataStr.Split(PROTOCOL_TERMINATION_SYMBOL_LOGGER);
            foreach (string item in items)
            {
                string itemSanitized = item.Trim();
                if (itemSanitized.Length == 0)
                { 
                    continue;
                }

                if(itemSanitized[0] == PROTOCOL_LOGFILE_HEADER_SYMBOL)
                {
                    // Only the single character after '#' is read as the format. Example: '#2'
                    // gives format 2, and '#12' gives 1, since Substring(1, 1) takes exactly one
                    // character.
                    string format = itemSanitized.Length > 1 ? itemSanitized.Substring(1, 1) : string.Empty;
                    if(format.Length == 0)
                    {
                        // A bare '#' has no format character and is rejected. This check lies
                        // outside the try block below, so the exception aborts the rest of the
                        // chunk and propagates to the caller of Parse; records pushed earlier in
                        // the chunk stay on the device state.
                        throw new ProtocolException("Log header has no content");
                    }
                    // int.Parse throws FormatException for a non-digit such as '#x', and like the
                    // check above this is not caught here. The stored value selects the branch of
                    // the format switch for this chunk and later ones.
                    device.State.TempLogDownloadFormat = int.Parse(format);
                }
                else if (itemSanitized[0] == PROTOCOL_INIT_SYMBOL)
                {
                    // Control frames go through the same generic frame parser; a null result from
                    // an unrecognised frame fails the type checks below and raises a
                    // ProtocolException.
                    ServerMessage msg = ParseGeneric(device, itemSanitized);
                    // The three accepted frames are the log download control messages that
                    // ParseGeneric builds from id 16 with selectors 1, 2 and 0.
                    if (!(msg is LogDownloadMessage_Started) && !(msg is LogDownloadMessage_SessionDone) && !(msg is LogDownloadMessage_Stopped))
                    {
                        throw new ProtocolException("Unexpected message. Expected start or end of log data.");
                    }
                    // Returning here drops any lines that follow the control frame in the same
                    // chunk.
                    return msg;
                }
                else
                {
                    // Stays null unless a branch builds a record; a line that leaves it null is
                    // neither pushed nor returned.
                    LogDownloadMessage_Data logMessage = null;
                    // Everything that can fail while decoding one record, including an unsupported
                    // format and a malformed line, is caught below, so a bad record does not stop
                    // the rest of the chunk.
                    try
                    {
                        // The format was set by an earlier header line, possibly in an earlier
                        // chunk. Only 1 and 2 are handled; any other value throws into the catch
                        // below, so every record line is logged as an error and skipped until a
                        // valid header arrives.
                        switch (device.State.TempLogDownloadFormat)
                        {
                            case 1:
                                {
                                    // The pattern is anchored only at the end: it matches when the
                                    // last character, optionally followed by ';', is a digit, word
                                    // character, whitespace, '.', ',', '-' or '+'. Example:
                                    // '12;3400;5' passes on its final '5'.
                                    Regex regexItems = new Regex("(?:[0-9\\.\\,\\-\\+\\w\\s];?)$");
                                    if (!regexItems.IsMatch(itemSanitized))
                                    {
                                        throw new ProtocolException("Data is not well formed");
                                    }
                                    // Format 1 has no record-type column: the whole line, split on
                                    // ';', goes to the engine info record. Example: '12;3400;5'
                                    // gives the fields 12, 3400 and 5.
                                    logMessage = new LogDownloadMessage_EngineInfo(itemSanitized.Split(PROTOCOL_SPLIT_SYMBOL));
                                    break;
                                }
                            case 2:
                                {
                                    // This pattern is not anchored, so IsMatch succeeds as soon as
                                    // one run of allowed characters appears anywhere in the line.
                                    Regex regexItems = new Regex("(?:[0-9\\.\\,\\-\\+\\w\\s]+;?)+");
                                    if (!regexItems.IsMatch(itemSanitized))
                                    {
                                        throw new ProtocolException("Data is not well formed");
                                    }
                                    string[] itemsArr = itemSanitized.Split(PROTOCOL_SPLIT_SYMBOL);
                                    // Format 2 needs a record type plus at least one value; a line
                                    // without ';' splits into a single field and is rejected here,
                                    // then logged by the catch below.
                                    if (itemsArr.Length < 2)
                                    {
                                        throw new ProtocolException("Inner data is empty");
                                    }
                                    // The first field names the record type and is dropped before
                                    // the values reach the record constructor. Example: '2;7;1'
                                    // builds a MapLoaded record from the fields 7 and 1.
                                    string dataType = itemsArr[0];
                                    switch (dataType)
                                    {
                                        case "1":
                                            logMessage = new LogDownloadMessage_EngineInfo(itemsArr.Skip(1).ToArray());
                                            break;
                                        case "2":
                                            logMessage = new LogDownloadMessage_MapLoaded(itemsArr.Skip(1).ToArray());
                                            break;
                                        case "3":
                                            logMessage = new LogDownloadMessage_LogName(itemsArr.Skip(1).ToArray());
                                            break;
                                        // Unknown record types leave logMessage null, so the line
                                        // is skipped without any error being logged.
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            default:
                                // Thrown inside the try, so it is logged once per record line
                                // rather than ending the download.
                                throw new ProtocolException("Unsupported data logger version");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Also catches any exception thrown by the record constructors; the
                        // failing line is reported through Analytics and the loop goes on with the
                        // next line.
                        Analytics.LogError(ex);
                    }

                    if (logMessage != null)
                    {
                        // Records build up on the device state across chunks; this method does not
                        // return them itself.
                        device.State.TempLogDownloadItems.Push(logMessage);
                    }
                }
            }

            // As in the system log path, a chunk without a control frame yields an empty, non-null
            // ServerMessage.
            return new ServerMessage { };
        }

        /// <summary>
        /// Parses the given data to a generic message, if message is understood
        /// Expects a messages string starting with '{'
        /// </summary>
        /// <param name="device"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="ProtocolException"></exception>
        private ServerMessage ParseGeneric(SparkDevice device, byte[] data)
        {
            // Decodes the whole chunk as UTF-8 and trims it before delegating. Parse uses this
            // overload outside downloads, while the download paths call the string overload with
            // single lines.
            string dataStr = Encoding.UTF8.GetString(data).Trim();
            return ParseGeneric(device, dataStr);
        }

        /// <summary>
        /// Parses the given data to a generic message, if message is understood
        /// Expects a messages string starting with '{'
        /// </summary>
        /// <param name="device"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="ProtocolException"></exception>
        private ServerMessage ParseGeneric(SparkDevice device, string dataStr)
        {

            //case: trailing data with no more INIT_SYMBOL, probably middle of an Ascii-Art logo
            int initIndex = dataStr.IndexOf(PROTOCOL_INIT_SYMBOL);
            // Parse then returns this null to its own caller. No warning is logged in this case,
            // unlike the unrecognised-frame case at the end of the string overload.
            if (initIndex == -1)
            {
                //probably not a generic TalmeLia protocol message, might be other type (firmware V1.14.4 or below)
                return null;
            }

            //find termination symbol
            int endIndex = dataStr.IndexOf(PROTOCOL_TERMINATION_SYMBOL, initIndex);
            // The search starts at the opening brace, so a '}' left before it by an earlier frame
            // is skipped. With no closing brace the slice runs to the end of the text. The
            // validation below requires a trailing '}', so such input ends in a ProtocolException
            // rather than a partial message.
            if(endIndex == -1)
            {
                // With this value the slice takes everything from '{' to the end of the text,
                // because the substring length endIndex - initIndex + 1 then reaches the last
                // character.
                endIndex = dataStr.Length - 1;
            }

            //split message into own 
            string messageStr = dataStr.Substring(initIndex, endIndex - initIndex + 1);

            //sanitize message (to prevent regex performance hit from backtracking)
            messageStr = Regex.Replace(messageStr, "[^" + 
                PROTOCOL_INIT_SYMBOL + "a-zA-Z0-9\\.\\,\\-\\+" + 
                PROTOCOL_SPLIT_SYMBOL + PROTOCOL_TERMINATION_SYMBOL + PROTOCOL_LOGFILE_HEADER_SYMBOL + "]+", string.Empty, RegexOptions.Compiled);

            //detect message, should be something like this {X;Y;Z1;Z2;...}
            Regex regex = new("^.*\\"+PROTOCOL_INIT_SYMBOL+"(?:[a-zA-Z0-9\\.\\,\\-\\+];?)+\\"+PROTOCOL_TERMINATION_SYMBOL+"$");
            // Before this check every run of characters outside letters, digits, '.', ',', '-',
            // '+' and the symbols '{', ';', '}' and '#' was removed, so whitespace and control
            // characters never reach the pattern. The pattern requires '{', one or more of
            // letters, digits and '.,-+' each optionally followed by a single ';', and '}' at the
            // very end. Example: '{1; 13 ;5}' becomes '{1;13;5}' and matches, while '{1;;5}' and
            // '{1;#}' fail.
            if (!regex.IsMatch(messageStr))
            {
                throw new ProtocolException($"Invalid data tag (was '{messageStr}')");
            }

            //cut Data tag to inner data
            int startIndex = messageStr.IndexOf(PROTOCOL_INIT_SYMBOL);
            // Cuts the frame down to its inner text: everything up to and including the first '{'
            // is removed, then everything from the first '}' onward. Example: '{1;3;0;1500}'
            // becomes '1;3;0;1500', which splits into the fields 1, 3, 0 and 1500.
            messageStr = messageStr.Remove(0, startIndex+1);
            int indexEnd = messageStr.IndexOf(PROTOCOL_TERMINATION_SYMBOL);
            messageStr = messageStr.Remove(indexEnd, messageStr.Length - indexEnd);

            //split message into its values
            string[] messageDatas = messageStr.Split(PROTOCOL_SPLIT_SYMBOL);

            if(messageDatas.Length == 0)
            {
                throw new ProtocolException("Inner data is empty");
            }

            //READ API VERSION, either 1 or 2
            int api_version = int.Parse(messageDatas[0]);

            // The API version comes from int.Parse on the first field, which throws
            // FormatException rather than ProtocolException when that field is not a number, e.g.
            // '{x;1}'. msg stays null whenever an id or a sub-selector is not listed in the
            // switches below.
            ServerMessage? msg = null;
            if (api_version == 1)
            {
                // Field 1 is the message id and the remaining fields become msgParams, so
                // msgParams[0] is the sub-selector that most groups switch on, and the
                // constructors receive the array with that selector still at index 0. Example:
                // '1;3;0;1500' gives id '3' and parameters '0' and '1500', which builds a
                // DatamonitorInfoEngineStateMessage.
                ParseArguments(messageDatas, out string msgId, out string[] msgParams);

                switch(msgId)
                {
                    // Datamonitor
                    case "0":
                        // Id 0 uses no parameters; any that are sent are ignored.
                        msg = new BootstrapMessage();
                        break;
                    case "1":
                        // Ids 1 and 2 pass the parameters straight to the constructor without a
                        // length check, so an empty array can reach it.
                        msg = new MainMenuMessage(msgParams);
                        break;
                    case "2":
                        msg = new DatamonitorStateMessage(msgParams);
                        break;
                    case "3":
                        // Most grouped ids reject an empty parameter list with a
                        // ProtocolException, but a sub-selector not listed in the inner switch
                        // just leaves msg null and ends in the 'not recognized' warning.
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for DatamonitorInfo)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new DatamonitorInfoEngineStateMessage(msgParams);
                                break;
                            case "1":
                                msg = new DatamonitorInfoInputSignalErrorMessage();
                                break;
                            case "2":
                                msg = new DatamonitorInfoOutputTimeoutMessage();
                                break;
                            case "3":
                                msg = new DatamonitorInfoBatteryStateMessage(msgParams);
                                break;
                            case "4":
                                msg = new DatamonitorInfoRpmTimingMessage(msgParams);
                                break;
                            case "5":
                                msg = new DatamonitorInfoRevLimiterMessage(msgParams);
                                break;
                            case "6":
                                msg = new DatamonitorInfoMapChangeMessage(msgParams);
                                break;
                        }
                        break;

                    // Maps
                    case "4":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for CreateMap)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                // Qualified with the V1 namespace because both the V1 and V2
                                // server message namespaces are imported and the version 2 branch
                                // uses a type of the same name; an unqualified name would be
                                // ambiguous.
                                msg = new Messages.Server.V1.CreateMapMessage_IdRequest(msgParams);
                                break;
                            case "1":
                                msg = new CreateMapMessage_FixedAdvanceRequest(msgParams);
                                break;
                            case "2":
                                msg = new Messages.Server.V1.CreateMapMessage_FixedAdvance(msgParams);
                                break;
                            case "3":
                                // Point requests need at least four parameters because the axis is
                                // read from msgParams[3]: '0' asks for an X value and '1' for a Y
                                // value. Example: '{1;4;3;2;5;1}' gives the parameters 3, 2, 5, 1
                                // and builds a CreateMapMessage_PointYRequest.
                                if (msgParams.Length < 4)
                                {
                                    throw new ProtocolException("Invalid inner data (not enough parameters for CreateMap_PointRequest)");
                                }
                                switch (msgParams[3])
                                {
                                    case "0":
                                        msg = new CreateMapMessage_PointXRequest(msgParams);
                                        break;
                                    case "1":
                                        msg = new CreateMapMessage_PointYRequest(msgParams);
                                        break;
                                }
                                break;
                            case "4":
                                msg = new CreateMapMessage_Done();
                                break;
                            case "5":
                                msg = new CreateMapMessage_Aborted(msgParams);
                                break;
                            case "6":
                                msg = new CreateMapMessage_RpmLimiterValueRequest(msgParams);
                                break;
                        }
                        break;
                    case "5":
                        // Unlike most groups, ids 5 and 14 do not throw on missing parameters;
                        // only the selector '1' produces a Done message, and every other case
                        // leaves msg null.
                        if (msgParams.Length > 0)
                        {
                            if (msgParams[0] == "1")
                            {
                                msg = new DeleteMapsMessage_Done();
                            }
                        }
                        break;
                    case "6":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for DeleteMap)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new DeleteMapMessage_IdRequest();
                                break;
                            case "1":
                                msg = new DeleteMapMessage_Done();
                                break;
                        }
                        break;
                    case "7":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for ChangeFixedAdvance)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new ChangeFixedAdvanceMessage_Request(msgParams);
                                break;
                            case "1":
                                msg = new ChangeFixedAdvanceMessage_Done();
                                break;
                        }
                        break;
                    case "8":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for LoadMap)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new ShowMapMessage_IdRequest();
                                break;
                            case "1":
                                msg = new ShowMapMessage_TimingPoint(msgParams);
                                break;
                            case "2":
                                msg = new ShowMapMessage_Error(msgParams);
                                break;
                            case "3":
                                msg = new ShowMapMessage_BaseInfo(msgParams);
                                break;
                            case "4":
                                msg = new ShowMapMessage_TimingSettings(msgParams);
                                break;
                            case "9":
                                msg = new ShowMapMessage_PowervalvePoint(msgParams);
                                break;
                        }
                        break;
                    case "9":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for LoadMap)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new LoadMapMessage_IdRequest();
                                break;
                            case "1":
                                msg = new LoadMapMessage_Done(msgParams);
                                break;
                            case "2":
                                msg = new LoadMapMessage_Error(msgParams);
                                break;
                        }
                        break;
                    case "10":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for TurnOffEngine)");
                        }
                        switch (msgParams[0])
                        {
                            case "1":
                                msg = new TurnOffEngineMessage_Done();
                                break;
                        }
                        break;

                    // Ignition Rev Limiter
                    case "11":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for RevLimiterState)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new RevLimiterStateOffMessage();
                                break;
                            case "1":
                                msg = new RevLimiterStateOnMessage(msgParams);
                                break;
                        }
                        break;
                    case "12":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for RevLimiterChange)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new RevLimiterChangeMessage_Request(msgParams);
                                break;
                            case "1":
                                msg = new RevLimiterChangeMessage_Done();
                                break;
                        }
                        break;

                    // Counters
                    case "13":
                        // Counters are built from whatever parameters arrive, without a length
                        // check.
                        msg = new CountersMessage(msgParams);
                        break;
                    case "14":
                        if (msgParams.Length > 0)
                        {
                            if (msgParams[0] == "1")
                            {
                                msg = new CountersResetMessage_Done();
                            }
                        }
                        break;

                    // Logger
                    case "15":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for LogRecord)");
                        }
                        // Id 15 has no sub-selector: any non-empty parameter list builds the
                        // record state message.
                        msg = new LogRecordStateMessage(msgParams);
                        break;
                    case "16":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for LogDownload)");
                        }
                        // These three frames are the ones ParseLogDownloadData accepts while a log
                        // download runs: '1' builds Started, '2' SessionDone and '0' Stopped.
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new LogDownloadMessage_Stopped();
                                break;
                            case "1":
                                msg = new LogDownloadMessage_Started(msgParams);
                                break;
                            case "2":
                                msg = new LogDownloadMessage_SessionDone();
                                break;
                        }
                        break;

                    // LED RPM Test
                    case "17":
                        // Id 17 means two different exchanges depending on the device: with LED
                        // RPM test support it is the LED test, otherwise it names the last log
                        // record. The selector values are swapped between them: '1' is Done for
                        // the LED test, but '0' is Done for the record name.
                        if (device.SupportsLedRpmTest())
                        {
                            if (msgParams.Length == 0)
                            {
                                throw new ProtocolException("Invalid inner data (no parameters for ActivateLedRpmTest)");
                            }
                            switch (msgParams[0])
                            {
                                case "0":
                                    msg = new ActivateLedRpmTestMessage_ThresholdRequest(msgParams);
                                    break;
                                case "1":
                                    msg = new ActivateLedRpmTestMessage_Done();
                                    break;
                            }
                        }
                        else
                        {
                            if (msgParams.Length == 0)
                            {
                                throw new ProtocolException("Invalid inner data (no parameters for SetLastLogRecordName)");
                            }
                            switch (msgParams[0])
                            {
                                case "0":
                                    msg = new SetLastLogRecordName_Done();
                                    break;
                                case "1":
                                    msg = new SetLastLogRecordName_NameRequest();
                                    break;
                            }
                        }
                        break;

                    // Configuration
                    case "19":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for SetConfiguration)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetConfigurationMessage_Done();
                                break;
                            case "1":
                                msg = new SetConfigurationMessage_PulseWidthRequest(msgParams);
                                break;
                            case "2":
                                msg = new SetConfigurationMessage_SignalTurnRequest(msgParams);
                                break;
                            case "3":
                                msg = new SetConfigurationMessage_SignalPolarityRequest();
                                break;
                            case "4":
                                msg = new SetConfigurationMessage_IgnitionTypeRequest();
                                break;
                            case "5":
                                msg = new SetConfigurationMessage_BatteryRequest();
                                break;
                        }
                        break;
                    case "20":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for CurrentConfiguration)");
                        }
                        msg = new CurrentConfigurationMessage(msgParams);
                        break;

                    // Map Switch
                    case "21":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for EnableMapSwitch)");
                        }
                        // Map switch requests need two levels: msgParams[0] must be '1' and
                        // msgParams[1] picks the map. Example: '{1;21;1;2}' builds
                        // EnableMapSwitchMessage_Map2Request, while '{1;21;0}' or a map number
                        // other than 1 or 2 leaves msg null.
                        if (msgParams[0] == "1")
                        {
                            if (msgParams.Length < 2)
                            {
                                throw new ProtocolException("Invalid inner data (no map selector for EnableMapSwitch)");
                            }
                            if (msgParams[1] == "1")
                            {
                                msg = new EnableMapSwitchMessage_Map1Request();
                            }
                            if (msgParams[1] == "2")
                            {
                                msg = new EnableMapSwitchMessage_Map2Request();
                            }
                        }
                        break;
                    case "22":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for MapSwitchStateMessage)");
                        }
                        msg = new MapSwitchStateMessage(msgParams);
                        break;

                    // Ignition live test
                    // (Client-Side)
                    case "23":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for ActivateSignalRpmTest)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SignalRpmTestStateOffMessage();
                                break;
                            case "1":
                                msg = new SignalRpmTestMessage_ThresholdRequest(msgParams);
                                break;
                            case "2":
                                msg = new SignalRpmTestStateOnMessage(msgParams);
                                break;
                        }
                        break;

                    // Quickshifter
                    case "25":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for QuickShiftState)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new QuickShiftStateOffMessage();
                                break;
                            case "1":
                                msg = new QuickShiftMessage_DelayRequest(msgParams);
                                break;
                            case "2":
                                msg = new QuickShiftStateOnMessage(msgParams);
                                break;
                        }
                        break;

                    // Service and License Device Activation
                    case "26":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for SetDeviceLicense)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetDeviceLicenseMessage_CodeRequest();
                                break;
                            case "1":
                                msg = new SetDeviceLicenseMessage_Done();
                                break;
                            case "2":
                                msg = new SetDeviceLicenseMessage_Error();
                                break;
                        }
                        break;

                    case "28":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for PinLock)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new PinLockMessage_PinRequest();
                                break;
                            case "1":
                                msg = new PinLockMessage_PinOk();
                                break;
                            case "2":
                                msg = new PinLockMessage_PinWrong();
                                break;
                            case "3":
                                msg = new PinLockMessage_NewPinRequest();
                                break;
                            case "4":
                                msg = new PinLockMessage_PinChanged(msgParams);
                                break;
                            case "5":
                                msg = new PinLockMessage_PinRemoved();
                                break;
                        }
                        break;

                    case "29":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for SensorBoxStatus)");
                        }
                        msg = new SensorBoxStatusMessage(msgParams);
                        break;

                    case "31":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for SetPowerValve)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetPowerValve_TypeRequest();
                                break;
                            case "1":
                                msg = new SetPowerValve_RpmThresholdRequest(msgParams);
                                break;
                            case "2":
                                msg = new SetPowerValve_EnabledRequest();
                                break;
                            case "3":
                                msg = new SetPowerValve_Done();
                                break;
                            case "4":
                                msg = new SetPowerValve_ErrorNoMap();
                                break;
                        }
                        break;

                    case "32":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for PowerValveStatus)");
                        msg = new PowerValveStatusMessage(msgParams);
                        break;

                    case "35":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SetStatorType)");
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetStatorType_TypeRequest();
                                break;
                            case "1":
                                msg = new SetStatorType_Done();
                                break;
                            case "2":
                                msg = new SetStatorType_StrokesRequest();
                                break;
                            case "3":
                                msg = new SetStatorType_PulsesRequest();
                                break;
                            case "4":
                                msg = new SetStatorType_MissingPulsesRequest();
                                break;
                            case "5":
                                msg = new SetStatorType_TdcPulsesRequest();
                                break;
                            case "6":
                                msg = new SetStatorType_SparkAdvancePulsesRequest();
                                break;
                            case "99":
                                msg = new SetStatorType_Error();
                                break;
                        }
                        break;

                    case "36":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SetPowerJet)");
                        // The selectors '11', '12' and '13' sit between '2' and '3'; case order
                        // has no effect, since each string is matched exactly.
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetPowerJet_ActivationModeRequest();
                                break;
                            case "1":
                                msg = new SetPowerJet_RpmThresholdStartRequest(msgParams);
                                break;
                            case "2":
                                msg = new SetPowerJet_RpmThresholdStopRequest(msgParams);
                                break;
                            case "11":
                                msg = new SetPowerJet_TpsMinRequest(msgParams);
                                break;
                            case "12":
                                msg = new SetPowerJet_TpsMaxRequest(msgParams);
                                break;
                            case "13":
                                msg = new SetPowerJet_FrequencyRequest();
                                break;
                            case "3":
                                msg = new SetPowerJet_EnabledRequest();
                                break;
                            case "4":
                                msg = new SetPowerJet_Done();
                                break;
                            case "5":
                                msg = new SetPowerJet_ErrorNoMap();
                                break;
                        }
                        break;
                
                    case "39":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SetSensors)");
                        // Id 39 recognises only the selector '99'; every other value leaves msg
                        // null.
                        switch (msgParams[0])
                        {
                            case "99":
                                msg = new SetSensors_Done();
                                break;
                        }
                        break;
                    case "42":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SetMultiPurposePinFunctionType)");
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetMultiPurposePinFunctionType_TypeRequest();
                                break;
                            case "1":
                                msg = new SetMultiPurposePinFunctionType_Done();
                                break;
                        }
                        break;

                    case "43":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SensorsConfig)");
                        msg = new SensorsConfigurationMessage(msgParams);
                        break;

                    case "44":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for OutputsConfig)");
                        msg = new OutputsConfigurationMessage(msgParams);
                        break;

                    case "45":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SetOutputs)");
                        switch (msgParams[0])
                        {
                            case "1":
                                msg = new SetOutputs_Done();
                                break;
                        }
                        break;

                    case "46":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for FuelWaterPump)");
                        msg = new FuelWaterPumpConfigurationMessage(msgParams);
                        break;

                    case "47":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for SetFuelWaterPump)");
                        switch (msgParams[0])
                        {
                            case "1":
                                msg = new SetFuelWaterPump_Done();
                                break;
                        }
                        break;

                    case "50":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for LaunchControl)");
                        msg = new LaunchControlConfigurationMessage(msgParams);
                        break;

                    case "51":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for LaunchControlConfig)");
                        switch (msgParams[0])
                        {
                            case "1":
                                msg = new SetLauchCtrl_Done();
                                break;
                        }
                        break;

                    case "94":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for RebootOta)");
                        // Only the first parameter decides: exactly '10' is success, and every
                        // other value, e.g. '{1;94;3}', builds the error message carrying the
                        // parameters.
                        if(msgParams[0] == "10")
                            msg = new RebootForOtaUpdate_Done();
                        else
                            msg = new RebootForOtaUpdate_Error(msgParams);
                        break;

                    case "95":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for Log)");
                        // Id 95 frames switch the system log download: '0' builds Started and '1'
                        // builds Stopped, the only frame ParseSystemLogDownloadData accepts while
                        // that download runs.
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SystemLogDownloadMessage_Started();
                                break;
                            case "1":
                                msg = new SystemLogDownloadMessage_Stopped();
                                break;
                        }
                        break;

                    case "96":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for Features)");
                        msg = new FeaturesMessage(msgParams);
                        break;

                    case "98":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for Bist)");
                        // Unlike the other groups, this switch has a default, so every self test
                        // selector yields a message. Listed selectors get their specific type, and
                        // any other value, such as '26', becomes a generic SelfTestMessage_Item.
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SelfTestMessage_Started();
                                break;
                            case "1":
                                msg = new SelfTestMessage_Ended(msgParams);
                                break;
                            case "7":
                                msg = new SelfTestMessage_LedGreen(msgParams);
                                break;
                            case "8":
                                msg = new SelfTestMessage_LedRed(msgParams);
                                break;
                            case "9":
                                msg = new SelfTestMessage_LedBlue(msgParams);
                                break;
                            case "10":
                                msg = new SelfTestMessage_VinRead(msgParams);
                                break;
                            case "11":
                                msg = new SelfTestMessage_IgnInputDefault(msgParams);
                                break;
                            case "12":
                                msg = new SelfTestMessage_IgnInputToggled(msgParams);
                                break;
                            case "13":
                                msg = new SelfTestMessage_MosfetsFeedback(msgParams);
                                break;
                            case "14":
                                msg = new SelfTestMessage_MosfetsIgnDriving(msgParams);
                                break;
                            case "15":
                                msg = new SelfTestMessage_MosfetsDrivingBack(msgParams);
                                break;
                            case "16":
                                msg = new SelfTestMessage_MosfetsPwrJetDriving(msgParams);
                                break;
                            case "17":
                                msg = new SelfTestMessage_MosfetsPwrJetDrivingBack(msgParams);
                                break;
                            case "18":
                                msg = new SelfTestMessage_MosfetsInjDriving(msgParams);
                                break;
                            case "19":
                                msg = new SelfTestMessage_MosfetsInjDrivingBack(msgParams);
                                break;
                            case "20":
                                msg = new SelfTestMessage_MapInputDefault(msgParams);
                                break;
                            case "21":
                                msg = new SelfTestMessage_MultiprpInputDefault(msgParams);
                                break;
                            case "22":
                                msg = new SelfTestMessage_TpsInputDefault(msgParams);
                                break;
                            case "23":
                                msg = new SelfTestMessage_ThermocoupleInputDefault(msgParams);
                                break;
                            case "24":
                                msg = new SelfTestMessage_AirpressureInputDefault(msgParams);
                                break;
                            case "25":
                                msg = new SelfTestMessage_TemperatureInputDefault(msgParams);
                                break;
                            case "29":
                                msg = new SelfTestMessage_TpsInputFull(msgParams);
                                break;
                            case "30":
                                msg = new SelfTestMessage_ThermocoupleInputFull(msgParams);
                                break;
                            case "31":
                                msg = new SelfTestMessage_AirpressureInputFull(msgParams);
                                break;
                            case "33":
                                msg = new SelfTestMessage_KnockCount(msgParams);
                                break;
                            case "34":
                                msg = new SelfTestMessage_TestInputDefault(msgParams);
                                break;
                            case "35":
                                msg = new SelfTestMessage_ServoPositiveOut(msgParams);
                                break;
                            case "36":
                                msg = new SelfTestMessage_ServoNegativeOut(msgParams);
                                break;
                            case "37":
                                msg = new SelfTestMessage_PjServoOut(msgParams);
                                break;
                            case "38":
                                msg = new SelfTestMessage_MosfetPumpDriving(msgParams);
                                break;
                            case "39":
                                msg = new SelfTestMessage_MosfetPumpDrivingBack(msgParams);
                                break;
                            case "40":
                                msg = new SelfTestMessage_MosfetPumpDrivingBack(msgParams);
                                break;
                            case "41":
                                msg = new SelfTestMessage_Ble(msgParams);
                                break;
                            default:
                                msg = new SelfTestMessage_Item(msgParams);
                                break;
                        }
                        break;
                    case "99":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for Dignostics)");
                        }
                        // Diagnostics takes the whole parameter list without a sub-selector.
                        msg = new DiagnosticsMessage(msgParams);
                        break;

                    default:
                        // An unknown id returns null straight away, so the 'not recognized'
                        // warning at the end is not logged for it and no Data is set.
                        Logging.LogWarning($"Unknown MSG_ID '{msgId}'");
                        return null;
                }
            }
            else if (api_version == 2)
            {
                // Version 2 frames use the same version;id;parameters layout, but only ids 4, 19,
                // 20, 29 and 37 are recognised; every other id falls to the default and ends as a
                // null message with a warning.
                ParseArguments(messageDatas, out string msgId, out string[] msgParams);

                switch (msgId)
                {
                    // Maps
                    case "4":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for CreateMap)");
                        }
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new TalmeLia.Communication.Protocol.Messages.Server.V2.CreateMapMessage_IdRequest(msgParams); //requestId == 0
                                break;
                            case "3":
                                // Version 2 point requests carry the map type in msgParams[1] and
                                // the axis in msgParams[4], so at least five parameters are
                                // needed. The map type is cast from int.Parse, which throws
                                // FormatException for a non-number; a number outside the three
                                // handled types raises the ProtocolException at the end of this
                                // chain.
                                if (msgParams.Length < 5)
                                {
                                    throw new ProtocolException("Invalid inner data (not enough parameters for CreateMap_PointRequest)");
                                }
                                MapType mapType = (MapType)int.Parse(msgParams[1]);
                                if (mapType == MapType.MAP_TIMING)
                                {
                                    switch (msgParams[4])
                                    {
                                        case "0":
                                            msg = new TalmeLia.Communication.Protocol.Messages.Server.V2.CreateTimingMapMessage_PointXRequest(msgParams); //requestId == 3
                                            break;
                                        case "1":
                                            msg = new TalmeLia.Communication.Protocol.Messages.Server.V2.CreateTimingMapMessage_PointYRequest(msgParams); //requestId == 3
                                            break;
                                    }
                                }
                                else if (mapType == MapType.MAP_INJECTOR)
                                {
                                    // Only injector maps have a third axis, where '2' requests a Z
                                    // value; an unlisted axis value leaves msg null.
                                    switch (msgParams[4])
                                    {
                                        case "0":
                                            msg = new CreateInjectionMapMessage_PointXRequest(msgParams); //requestId == 3
                                            break;
                                        case "1":
                                            msg = new CreateInjectionMapMessage_PointYRequest(msgParams); //requestId == 3
                                            break;
                                        case "2":
                                            msg = new CreateInjectionMapMessage_PointZRequest(msgParams); //requestId == 3
                                            break;
                                    }
                                }
                                else if (mapType == MapType.MAP_POWERVALVE)
                                {
                                    switch (msgParams[4])
                                    {
                                        case "0":
                                            msg = new CreatePowervalveMapMessage_PointXRequest(msgParams); //requestId == 3
                                            break;
                                        case "1":
                                            msg = new CreatePowervalveMapMessage_PointYRequest(msgParams); //requestId == 3
                                            break;
                                    }
                                }
                                else
                                {
                                    throw new ProtocolException("Invalid inner data (invalid map type for CreateMap_PointRequest)");
                                }
                               
                                break;
                            case "4":
                                // Done and Aborted keep the version 1 selectors '4' and '5'; the
                                // version 1 selectors '1', '2' and '6' are not listed here and
                                // leave msg null.
                                msg = new CreateMapMessage_Done();
                                break;
                            case "5":
                                msg = new CreateMapMessage_Aborted(msgParams);
                                break;
                        }
                        break;

                    // Configuration
                    case "19":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for SetConfiguration)");
                        }
                        // The selector numbering differs from version 1: '1' is now the pickup
                        // sensor threshold, and pulse width, signal turn, signal polarity,
                        // ignition type and battery each move up by one. Example: '{2;19;2}'
                        // builds SetConfigurationMessage_PulseWidthRequest, which version 1 sends
                        // as '{1;19;1}'.
                        switch (msgParams[0])
                        {
                            case "0":
                                msg = new SetConfigurationMessage_Done();
                                break;
                            case "1":
                                msg = new SetConfiguration_PickupSensorThresholdRequest(msgParams);
                                break;
                            case "2":
                                msg = new SetConfigurationMessage_PulseWidthRequest(msgParams);
                                break;
                            case "3":
                                msg = new SetConfigurationMessage_SignalTurnRequest(msgParams);
                                break;
                            case "4":
                                msg = new SetConfigurationMessage_SignalPolarityRequest();
                                break;
                            case "5":
                                msg = new SetConfigurationMessage_IgnitionTypeRequest();
                                break;
                            case "6":
                                msg = new SetConfigurationMessage_BatteryRequest();
                                break;
                        }
                        break;

                    case "20":
                        if (msgParams.Length == 0)
                        {
                            throw new ProtocolException("Invalid inner data (no parameters for CurrentConfiguration)");
                        }
                        // Id 20 in version 2 builds the TalmeLiaOne V2 configuration type instead
                        // of the version 1 CurrentConfigurationMessage.
                        msg = new TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2.CurrentConfiguration(msgParams);
                        break;

                    // IO Configuration
                    case "29":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for Sensors)");
                        // Id 29 in version 1 builds SensorBoxStatusMessage; in version 2 the same
                        // id builds the V2 SensorsMessage.
                        msg = new TalmeLia.Communication.Protocol.Messages.Server.V2.SensorsMessage(msgParams);
                        break;

                    case "37":
                        if (msgParams.Length == 0)
                            throw new ProtocolException("Invalid inner data (no parameters for PowerJetStatus)");
                        // Id 37 is handled only in version 2.
                        msg = new PowerJetStatusMessage(msgParams);
                        break;

                    default:
                        // No warning is logged here; the null msg is reported by the check after
                        // the version branches.
                        break;
                }
            }
            else
            {
                // Any version other than 1 or 2, e.g. '{3;1}', is rejected.
                throw new ProtocolException($"Unsupported API version '{api_version}'");
            }

            if(msg != null)
            {
                // Data holds only the inner text, without braces or any discarded surrounding
                // text. Example: for '{1;13;5}' it is the UTF-8 bytes of '1;13;5'.
                msg.Data = Encoding.UTF8.GetBytes(messageStr);
            }
            else
            {
                // The warning quotes the full text handed to this method, including anything
                // outside the frame.
                Logging.LogWarning($"Message '{dataStr}' not recognized, will be null");
            }

            return msg;
        }

        /// <summary>
        /// Extracts message id and parameter values from inner message data
        /// </summary>
        /// <param name="innerData">The inner data to extract from</param>
        /// <param name="msgId">Extracted message id</param>
        /// <param name="parameters">Extracted parameter values</param>
        /// <exception cref="ProtocolException">If data format violation or missing message id</exception>
        private static void ParseArguments(string[] innerData, out string msgId, out string[] parameters)
        {
            // A frame must hold at least a version and an id; '{1}' splits into one field and is
            // rejected here.
            if (innerData.Length < 2)
            {
                throw new ProtocolException("Invalid inner data (missing MSG_ID)");
            }
            msgId = innerData[1];
            // With exactly two fields, e.g. '1;0', the parameters stay an empty array rather than
            // null, so callers can always test Length.
            parameters = Array.Empty<string>();
            if (innerData.Length > 2)
            {
                parameters = new string[innerData.Length - 2];
                // Copies every field after the id in order. Example: '2;19;2' yields the single
                // parameter '2'.
                Array.Copy(innerData, 2, parameters, 0, parameters.Length);
            }
        }
    }
}
