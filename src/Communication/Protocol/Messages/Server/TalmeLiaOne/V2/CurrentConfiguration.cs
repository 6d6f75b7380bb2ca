using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using System;
using System.Linq;

namespace TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2
{
    public class CurrentConfiguration : ServerMessage
    {

        /// <summary>
        /// The field order differs from V1: index 0 is the pickup threshold, and the rest shift by
        /// one.
        /// </summary>
        public CurrentConfiguration(string[] p) : base()
        {
            // The unit sends pulse width in tens, so a raw 25 becomes 250. Any parse failure
            // throws.
            TalmeLiaOneConfiguration c = new()
            {
                PulseWidth = int.Parse(p[1]) * 10,
                SignalPerTurn = int.Parse(p[2]),
                Polarity = (Polarity)Enum.Parse(typeof(Polarity), p[3]),
                IgnitionType = (IgnitionType)Enum.Parse(typeof(IgnitionType), p[4]),
                Battery = int.Parse(p[5]) == 0 ? false : true,
            };
            // If the setup matches a known preset, a copy of the preset replaces the parsed one.
            // Every preset must be a TalmeLiaOneConfiguration, or the cast throws.
            BaseSparkConfiguration? b = App.CONFIG_PRESETS.FirstOrDefault(i =>
            {
                return ((TalmeLiaOneConfiguration)i).Equals(c, false);
            });
            if (b is TalmeLiaOneConfiguration preset)
            {
                c = new TalmeLiaOneConfiguration(preset.Name, preset.SignalPerTurn, preset.IgnitionType, preset.Polarity, preset.Battery, preset.PulseWidth, preset.ConfigurablePulseWidth, preset.ConfigurablePickupSensor);
            }
            // This is set after the preset swap, on the copy, so the shared preset object keeps its
            // own threshold.
            c.PickupSensorThreshold = int.Parse(p[0]);
            this.Config = c;
        }

        public CurrentConfiguration(TalmeLiaOneConfiguration config)
        {
            this.Config = config;
        }

        public TalmeLiaOneConfiguration Config { get; }
    }
}
