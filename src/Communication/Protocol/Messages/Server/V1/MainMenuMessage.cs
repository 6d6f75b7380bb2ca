/*
 * Fills device identity fields from a reply of any length and substitutes a default for each
 * missing field, so a short or empty array never throws because of missing entries. Firmware
 * version, hardware revision and serial stay strings and default to "0". Model type, license code
 * and pin function are parsed only when their field exists.
 */
using System;

using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class MainMenuMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public MainMenuMessage(string[] p) {
			if (p.Length >= 1) {
                FirmwareVersion = p[0];
            } else {
                FirmwareVersion = "0";
            }
			if (p.Length >= 2) {
                HardwareRevision = p[1];
            } else {
                HardwareRevision = "0";
            }
            if (p.Length >= 3) {
                Serial = p[2];
            } else {
                Serial = "0";
            }
            if (p.Length >= 4) {
                // The values "255" and "13056" are rewritten to "0" before parsing, which changes
                // the caller's array in place.
                if (p[3] == "255" || p[3] == "13056") {
                    p[3] = "0";
                }
                ModelType= (SparkModelType)Enum.Parse(typeof(SparkModelType), p[3]);
            } else {
                ModelType = SparkModelType.DEVELOPMENT;
            }
            if (p.Length >= 5) {
                LicenseCode = uint.Parse(p[4]);
            } else {
                LicenseCode = 0;
            }
            // Requires seven fields because the pin function sits at index 6; field 5 is never
            // read.
            if (p.Length >= 7) {
                MultiPurposePinFunctionType = (MultiPurposePinFunctionType)Enum.Parse(typeof(MultiPurposePinFunctionType), p[6]);
            } else {
                MultiPurposePinFunctionType = MultiPurposePinFunctionType.MULTIPRP_FUNC_QUICKSHIFT_D;
            }
        }

        /// <summary>
        /// Leaves MultiPurposePinFunctionType at its enum default rather than the
        /// MULTIPRP_FUNC_QUICKSHIFT_D fallback that the parsing constructor uses.
        /// </summary>
        public MainMenuMessage(
            string firmwareVersion,
            string hardwareRevision,
            string serial,
            SparkModelType modelType,
            uint licenseCode
            ) {
            FirmwareVersion = firmwareVersion;
            HardwareRevision = hardwareRevision;
            Serial = serial;
            ModelType = modelType;
            LicenseCode = licenseCode;
        }

        public string FirmwareVersion { get; }
        public string HardwareRevision { get; }
        public string Serial { get; }
        public SparkModelType ModelType { get; }
        public uint LicenseCode { get; }
        public uint InitError { get; }

        public MultiPurposePinFunctionType MultiPurposePinFunctionType { get; }
    }
}
