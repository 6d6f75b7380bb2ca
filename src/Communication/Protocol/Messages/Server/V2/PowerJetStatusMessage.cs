/*
 * Parses a Power Jet status report of eight positional fields into read-only properties, or builds
 * the same message from values given directly. The field order in the array matches the order the
 * properties are assigned: enabled flag, mode, map ID, the two activation thresholds, the TPS
 * range and then the frequency.
 */
using System;

using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    /// <summary>
    /// Received from the device, when the Power Jet status is updated
    /// </summary>
    public class PowerJetStatusMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public bool Enabled { get; }
        public SparkDevice.PowerJetActivationMode Mode { get; }

        public uint MapId { get; }
        public uint ActivationThresholdStart { get; }
        public uint ActivationThresholdStop { get; }
        public uint ActivationTpsMin { get; }
        public uint ActivationTpsMax { get; }
        public uint ActivationFrequency { get; }

        /// <summary>
        /// Creates a message from a string array obtained from the device api
        /// </summary>
        /// <param name="p"></param>
        public PowerJetStatusMessage(string[] p)
        {
            // Any nonzero integer counts as enabled, so "2" gives true and "0" gives false; a
            // non-numeric field throws from Int32.Parse.
            Enabled = Int32.Parse(p[0]) != 0;
            // The mode arrives as its integer value and is cast straight to the enum.
            Mode = (SparkDevice.PowerJetActivationMode)Int32.Parse(p[1]);
            // These fields use UInt32.Parse, so a negative value such as "-1" throws
            // OverflowException rather than wrapping.
            MapId = UInt32.Parse(p[2]);
            ActivationThresholdStart = UInt32.Parse(p[3]);
            ActivationThresholdStop = UInt32.Parse(p[4]);
            ActivationTpsMin = UInt32.Parse(p[5]);
            ActivationTpsMax = UInt32.Parse(p[6]);
            ActivationFrequency = UInt32.Parse(p[7]);
        }

        /// <summary>
        /// Constructor intended for outgoing processing
        /// </summary>
        public PowerJetStatusMessage(bool enabled, SparkDevice.PowerJetActivationMode mode, uint mapId, uint activationThresholdStart, uint activationThresholdStop, uint activationTpsMin, uint activationTpsMax, uint activationFrequency)
        {
            Enabled = enabled;
            Mode = mode;
            MapId = mapId;
            ActivationThresholdStart = activationThresholdStart;
            ActivationThresholdStop = activationThresholdStop;
            ActivationTpsMin = activationTpsMin;
            ActivationTpsMax = activationTpsMax;
            ActivationFrequency = activationFrequency;
        }
    }
}
