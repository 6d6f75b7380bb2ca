/*
 * Turns a sensor update of seven positional fields into read-only readings, or builds one from
 * given values. Every reading except the knock count is parsed as a float with App.FLOAT_FORMAT_2
 * as the format provider, and the knock count is parsed as an unsigned integer.
 */
using System;

using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    /// <summary>
    /// Received from the device, when the sensors are updated
    /// </summary>
    public class SensorsMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public float BoardVin { get; }

        public float Tps { get; }

        public float DcCurrent { get; }

        public float Thermocouple { get; }

        public uint Knocks { get; }

        public float AirTemperature { get; }

        public float AirPressure { get; }

        public SensorsMessage(string[] p)
        {
            // Indexes start at 0 here, unlike the request messages that skip p[0]; the array must
            // hold at least seven entries or an IndexOutOfRangeException is thrown.
            BoardVin = Single.Parse(p[0], App.FLOAT_FORMAT_2);
            Tps = Single.Parse(p[1], App.FLOAT_FORMAT_2);
            DcCurrent = Single.Parse(p[2], App.FLOAT_FORMAT_2);
            Thermocouple = Single.Parse(p[3], App.FLOAT_FORMAT_2);
            Knocks = UInt32.Parse(p[4]);
            AirTemperature = Single.Parse(p[5], App.FLOAT_FORMAT_2);
            AirPressure = Single.Parse(p[6], App.FLOAT_FORMAT_2);
        }
        

        public SensorsMessage(float boardVin, float tps, float dc, float thermocouple, uint knocks, float airTemperature, float airPressure)
        {
            BoardVin = boardVin;
            Tps = tps;
            DcCurrent = dc;
            Thermocouple = thermocouple;
            Knocks = knocks;
            AirTemperature = airTemperature;
            AirPressure = airPressure;
        }
    }
}
