/*
 * Holds one sensor readout as read-only values, built either by parsing a split text message or
 * directly from numbers.
 */
using System;
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoSensorsMessage : ServerMessage
    {
        /// <summary>
        /// Element 0 is skipped and elements 1 to 6 are read in fixed order, so p needs at least
        /// seven entries; a missing or malformed value throws.
        /// </summary>
        public DatamonitorInfoSensorsMessage(String[] p)
        {
            this.Tps = Single.Parse(p[1], App.FLOAT_FORMAT_2);
            this.DcCurrent = Single.Parse(p[2], App.FLOAT_FORMAT_2);
            this.Thermocouple = Single.Parse(p[3], App.FLOAT_FORMAT_2);
            // Parsed without the float format, so a negative or fractional count throws.
            this.Knocks = UInt32.Parse(p[4]);
            this.AirTemperature = Single.Parse(p[5], App.FLOAT_FORMAT_2);
            this.AirPressure = Single.Parse(p[6], App.FLOAT_FORMAT_2);
        }

        /// <summary>
        /// Stores the values exactly as given, with no range checks.
        /// </summary>
        public DatamonitorInfoSensorsMessage(float tps, float dc, float thermocouple, uint knocks, float airTemperature, float airPressure)
        {
            this.Tps = tps;
            this.DcCurrent = dc;
            this.Thermocouple = thermocouple;
            this.Knocks = knocks;
            this.AirTemperature = airTemperature;
            this.AirPressure = airPressure;
        }
        

        /// <summary>
        /// Get-only, so values are fixed once constructed.
        /// </summary>
        public float Tps { get; }
        public float DcCurrent {get;}
        public float Thermocouple {get;}
        public uint Knocks {get;}
        public float AirTemperature {get;}
        public float AirPressure {get;}
    }
}
