/*
 * Turns five text fields from the device into a TalmeLiaOneConfiguration, preferring a matching
 * entry of App.CONFIG_PRESETS, or wraps a given configuration.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using System;
using System.Linq;

namespace TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V1
{
    public class CurrentConfigurationMessage : ServerMessage
    {

        public CurrentConfigurationMessage(string[] p) : base()
        {
            // Needs at least five fields, else IndexOutOfRangeException; PulseWidth is the wire
            // value times ten, so "15" becomes 150, and any nonzero battery value means true.
            TalmeLiaOneConfiguration c = new()
            {
                PulseWidth = int.Parse(p[0]) * 10,
                SignalPerTurn = int.Parse(p[1]),
                Polarity = Enum.Parse<Polarity>(p[2]),
                IgnitionType = Enum.Parse<IgnitionType>(p[3]),
                Battery = int.Parse(p[4]) == 0 ? false : true,
            };
            // A matching preset replaces the parsed object, so callers get the preset's own
            // instance. Non-TalmeLiaOne presets make the cast throw.
            BaseSparkConfiguration? b = App.CONFIG_PRESETS.FirstOrDefault(i =>
            {
                return ((TalmeLiaOneConfiguration)i).Equals(c, false);
            });
            if (b is not null)
            {
                c = (TalmeLiaOneConfiguration)b;
            }
            this.Config = c;
        }

        /// <summary>
        /// Skips parsing and the preset lookup, storing the given object as Config.
        /// </summary>
        public CurrentConfigurationMessage(TalmeLiaOneConfiguration config)
        {
            this.Config = config;
        }

        public BaseSparkConfiguration Config { get; }
    }
}
