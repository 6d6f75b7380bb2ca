using ConnectedDevice.NET.Exceptions;
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using SparkLibrary.NET;
using System.Linq;

namespace TalmeLia.Communication.Protocol;

/// <summary>
/// Serves as an API to issue client commands to a <see cref="SparkDevice"/>
/// </summary>
public class ClientApi
{
    #region Static Methods
    /// <summary>
    /// Sends a <see cref="ClientMessage"/>
    /// </summary>
    /// <param name="m">The message to send</param>
    public static void Send(ClientMessage m)
    {
        // The connection check runs before the 40 ms wait, so a disconnected call throws without
        // waiting.
        CheckCommunication();
        Task.Delay(40).Wait();
        AppState.CurrentCommunicator!.SendData(m);
    }

    /// <summary>
    /// Cancels the current operation on the device if one is running
    /// </summary>
    public static void CancelCurrentOperation()
    {
        Send(new CancelOperationMessage());
    }

    /// <summary>
    /// Controls Datamonitor State on <see cref="SparkDevice"/>
    /// </summary>
    /// <param name="state">On or Off</param>
    public static void SetDatamonitor(DatamonitorState state)
    {
        // With no connected device this returns silently, whereas Send throws
        // NotConnectedException.
        SparkDevice? device = AppState.ConnectedDevice;
        if (device == null)
        {
            return;
        }

        // Only switching on is refused while logging. Switching off is always allowed.
        if (state == DatamonitorState.ON && 
            device.State.CurrentLogRecordState.IsRunning &&
            !device.SupportsMonitorWhileLogging())
        {
            Logging.LogError($"Cannot set Datamonitor to {state.ToString()}. This unit does not support it while Logger is enabled.");
            return;
        }

        // The message stays null when the device already reports the requested state, so no
        // command is sent and there is no delay.
        ClientMessage? message = null;
        if (state == DatamonitorState.OFF && device.State.CurrentDatamonitorState != DatamonitorState.OFF)
        {
            message = new SetDatamonitorOffMessage();
        }
        else if (state == DatamonitorState.ON && device.State.CurrentDatamonitorState != DatamonitorState.ON)
        {
            message = new SetDatamonitorOnMessage();
        }

        if (message != null)
        {
            Logging.LogDebug($"Setting Datamonitor to {state.ToString()}");
            Send(message);

            // The state is recorded only after Send returns, so a NotConnectedException leaves the
            // stored state unchanged. Once recorded, repeating the same request sends nothing.
            device.State.CurrentDatamonitorState = state;
            Task.Delay(100).Wait();
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Makes sure the device is connected
    /// </summary>
    /// <exception cref="NotConnectedException"></exception>
    private static void CheckCommunication()
    {
        if (AppState.CurrentCommunicator == null || AppState.CurrentCommunicator.ConnectedDevice == null)
        {
            throw new NotConnectedException("Device is not connected");
        }
    }

    /// <summary>
    /// Converts a <see cref="MapType"/> to its string representation
    /// </summary>
    /// <param name="type">The type to convert</param>
    /// <returns>The <see cref="MapType"/> as a string</returns>
    public static string MapTypeToString(MapType type)
    {
        string? output = null;
        switch (type)
        {
            case MapType.MAP_TIMING:
                output = "TIM";
                break;
            case MapType.MAP_INJECTOR:
                output = "INJ";
                break;
            case MapType.MAP_POWERJET:
                output = "PJT";
                break;
            case MapType.MAP_POWERVALVE:
                output = "PVL";
                break;
        }

        return output;
    }

    /// <summary>
    /// Takes the type and map ID and returns the concatenated string
    /// </summary>
    /// <remarks>
    /// I.e. INJ + 5 would yield "INJ_5".
    /// This does not apply to timing maps, which have no prefix
    /// </remarks>
    public static string MapIdToFullId(MapType type, uint id)
    {
        if (type == MapType.MAP_TIMING)
        {
            return id + "";
        }
        // For example, MAP_INJECTOR with 5 yields "INJ_5".
        return MapTypeToString(type) + "_" + id;
    }

    /// <summary>
    /// Parses the given map's full ID into its type and subsequent ID
    /// </summary>
    /// <remarks>
    /// I.e. "INJ_3" would set <paramref name="type"/> as Injector and <paramref name="id"/> as 3
    /// </remarks>
    /// <exception cref="ArgumentException">If the structure of the <paramref name="fullId"/> is unrecognized</exception>
    /// <param name="fullId">The full ID of the map</param>
    /// <param name="type">Output <see cref="MapType"/></param>
    /// <param name="id">Output ID</param>
    public static void ParseMapFullId(string fullId, out MapType type, out uint id)
    {
        // Bare digits mean a timing map, which matches MapIdToFullId writing timing IDs without a
        // prefix. For example, timing 7 becomes "7" and parses back to timing 7.
        if (fullId.All(char.IsDigit))
        {
            type = MapType.MAP_TIMING;
            if (uint.TryParse(fullId, out id)) return;
        }
        else if (fullId.StartsWith("TIM_"))
        {
            type = MapType.MAP_TIMING;
            if (uint.TryParse(fullId[4..], out id)) return;
        }
        else if (fullId.StartsWith("INJ_"))
        {
            type = MapType.MAP_INJECTOR;
            if (uint.TryParse(fullId[4..], out id)) return;
        }
        else if (fullId.StartsWith("PJT_"))
        {
            type = MapType.MAP_POWERJET;
            if (uint.TryParse(fullId[4..], out id)) return;
        }
        else if (fullId.StartsWith("PVL_"))
        {
            type = MapType.MAP_POWERVALVE;
            if (uint.TryParse(fullId[4..], out id)) return;
        }
        // Prefixes are matched case-sensitively, so "inj_3" reaches this throw, as does an ID whose
        // number does not parse, such as "INJ_x" or an empty ID.
        throw new ArgumentException("Unrecognized map ID " + fullId);
    }
    #endregion
}
