/*
 * Reads valve type, map id, RPM activation threshold and enabled flag from fields 0 to 3, with an
 * optional inverted-logic flag in field 4.
 */
using System;

using ConnectedDevice.NET.Communication.Protocol;

using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class PowerValveStatusMessage : ServerMessage
    {
        public PowerValveStatusMessage(string[] p) {
            // The integer is cast straight to PowerValveType without a defined-value check, so an
            // unlisted number such as 7 is kept as is.
            Type = (PowerValveType)int.Parse(p[0]);
			MapId = uint.Parse(p[1]);
			ActivationThreshold = uint.Parse(p[2]);
			// Compared numerically, so "00" also means disabled.
			Enabled = int.Parse(p[3]) != 0;
            if (p.Length > 4) {
                InvertedLogic = int.Parse(p[4]) != 0;
            } else {
                InvertedLogic = false;
            }
        }
        public PowerValveStatusMessage(
            PowerValveType type, 
            uint mapId, 
            uint rpmThreshold, 
            bool enabled, 
            bool inverted) {
            Type = type;
            MapId = mapId;
            ActivationThreshold = rpmThreshold;
            Enabled = enabled;
            InvertedLogic = inverted;
        }

        public PowerValveType Type { get; }
        public uint MapId { get; }
        public uint ActivationThreshold { get; }
        public bool Enabled { get; }
        public bool InvertedLogic { get; }
    }
}
