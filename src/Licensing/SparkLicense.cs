/*
 * Decodes a device license into feature flags. FromString decrypts a Base64 string with an AES key
 * built from the device serial, reads a small JSON object and hands its numeric code to FromCode,
 * which unpacks bit fields into the properties. Neither factory throws: each failure comes back as
 * a SparkLicense whose Error holds a LicenseException and whose features stay at the constructor
 * defaults. A decoded license has Error set to null, so callers should check Error before trusting
 * the flags.
 */
using TalmeLia.Models;
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TalmeLia.Licensing
{
    public class SparkLicense
    {
        /// <summary>
        /// Defaults describe an unlicensed device: no ignition types, one timing map, all options
        /// off, and Error preset to LicenseMissingException, so a license that never gets through
        /// FromCode reads as missing.
        /// </summary>
        public SparkLicense()
        {
            SupportedIgnitionTypes = Array.Empty<IgnitionType>();
            TimingMapsCount = 1;
            SupportsLogging = false;
            SupportsQuickShift = false;
            SupportsSignalRpmTest = false;

            Error = new LicenseMissingException();
        }

        public IgnitionType[] SupportedIgnitionTypes { get; internal set; }
        public uint TimingMapsCount { get; internal set; }
        public bool SupportsLogging { get; internal set; }
        public bool SupportsQuickShift { get; internal set; }
        public bool SupportsSignalRpmTest { get; internal set; }
        public uint Code { get; internal set; }
        public LicenseException Error { get; internal set; }

        /// <summary>
        /// Bit positions within the 32-bit code, counted from the least significant bit; the fields
        /// sit side by side and FromCode reads only bits 0 to 11.
        /// </summary>
        static readonly int FORMAT_START_IDX = 0;
        static readonly int FORMAT_LENGTH = 3;
        static readonly int IGNITIONTYPES_START_IDX = 3;
        static readonly int IGNITIONTYPES_LENGTH = 2;
        static readonly int MAPSCOUNT_START_IDX = 5;
        static readonly int MAPSCOUNT_LENGTH = 4;
        static readonly int DATALOGGER_START_IDX = 9;
        static readonly int DATALOGGER_LENGTH = 1;
        static readonly int QUICKSHIFT_START_IDX = 10;
        static readonly int QUICKSHIFT_LENGTH = 1;
        static readonly int OUTPUTOVERRPMTHR_START_IDX = 11;
        static readonly int OUTPUTOVERRPMTHR_LENGTH = 1;

        public static SparkLicense FromString(SparkDevice dev, String s)
        {
            try
            {
                if (dev == null || string.IsNullOrEmpty(dev.Serial))
                {
                    throw new LicenseException("Invalid Spark device");
                }

                string key = dev.Serial;
                int serialInt;
                // Numeric serials are normalised, so "00123" and "123" yield the same key; other
                // serials are used as given.
                if (int.TryParse(dev.Serial, out serialInt))
                {
                    key = serialInt.ToString();
                }

                // The padded string's UTF-8 bytes become the AES key, and the Key setter throws
                // unless they come to 16, 24 or 32 bytes, so a serial that pushes the key past 16
                // characters may fail here and be reported through Error by the catch below.
                key = ("KEYPFX_" + key).PadRight(16, '#');

                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
                byte[] cipherData = Convert.FromBase64String(s);
                string plainText = null;

                using (Aes aes = Aes.Create())
                {
                    aes.Key = keyBytes;
                    aes.IV = new byte[16]; // IV of zeros

                    var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream msDecrypt = new MemoryStream(cipherData))
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // A wrong key or corrupt data usually fails here on padding, or later when
                        // the text is parsed as JSON; both end in the catch.
                        plainText = srDecrypt.ReadToEnd();
                    }
                }

                // The decrypted text should be: { "v": 0, "c": __code__ }
                var s_doc = JsonDocument.Parse(plainText).RootElement;
                // A missing property, or a value that does not fit a uint, throws and is reported
                // through Error; only version 0 is understood.
                var version = s_doc.GetProperty("v").GetUInt32();
                if (version == 0)
                {
                    var code = s_doc.GetProperty("c").GetUInt32();
                    return FromCode(code);
                }
                else
                {
                    throw new LicenseException("Unrecognized license");
                }
            }
            catch (Exception e)
            {
                // Exceptions that are already LicenseExceptions keep their type and message; any
                // other exception is wrapped so it stays reachable as the inner exception.
                LicenseException pEx = e is LicenseException ? (LicenseException)e : new LicenseException(e);
                return new SparkLicense() { Error = pEx };
            }
        }

        public static SparkLicense FromCode(uint code)
        {
            try
            {
                // Zero means no license at all and is reported as missing rather than as a bad
                // format.
                if (code == 0)
                {
                    throw new LicenseMissingException();
                }

                // A BitArray built from one int holds 32 entries, entry i being bit i of code, so
                // the index constants address bits from the least significant end.
                var bitArray = new BitArray(new int[] { (int)code });

                var bytes = new bool[bitArray.Count];
                bitArray.CopyTo(bytes, 0);

                // Format
                bool[] format = new bool[FORMAT_LENGTH];
                Array.Copy(bytes, FORMAT_START_IDX, format, 0, FORMAT_LENGTH);
                // The format field in bits 0 to 2 must convert to 0, and any other value is
                // rejected. For example, code 1560 (bits 3, 4, 9 and 10 set) passes, gives TCI and
                // CDI, takes the map count from the clear bits 5 to 8, and turns on logging and
                // quick shift but not the RPM signal test.
                if (Utils.BooleanToUInt32(format) == 0)
                {
                    var license = new SparkLicense() { Code = code };

                    // Ignition types
                    bool[] ignitionTypes = new bool[IGNITIONTYPES_LENGTH];
                    Array.Copy(bytes, IGNITIONTYPES_START_IDX, ignitionTypes, 0, IGNITIONTYPES_LENGTH);

                    var suppIgnTypes = new System.Collections.Generic.List<IgnitionType>();
                    if (ignitionTypes[0]) suppIgnTypes.Add(IgnitionType.TCI);
                    if (ignitionTypes[1]) suppIgnTypes.Add(IgnitionType.CDI);
                    license.SupportedIgnitionTypes = suppIgnTypes.ToArray();

                    // Timing maps count
                    bool[] mapsCount = new bool[MAPSCOUNT_LENGTH];
                    Array.Copy(bytes, MAPSCOUNT_START_IDX, mapsCount, 0, MAPSCOUNT_LENGTH);
                    license.TimingMapsCount = Utils.BooleanToUInt32(mapsCount);

                    license.SupportsLogging = bytes[DATALOGGER_START_IDX];
                    license.SupportsQuickShift = bytes[QUICKSHIFT_START_IDX];
                    license.SupportsSignalRpmTest = bytes[OUTPUTOVERRPMTHR_START_IDX];
                    // Clearing the Error that the constructor preset marks this license as valid.
                    license.Error = null;
                    return license;
                }
                else
                {
                    throw new LicenseException("Invalid format");
                }
            }
            catch (Exception e)
            {
                LicenseException pEx = e is LicenseException ? (LicenseException)e : new LicenseException(e);
                return new SparkLicense() { Error = pEx };
            }
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(String message) : base(message) { }
        /// <summary>
        /// Reuses the wrapped exception's message as this one's and keeps the original as
        /// InnerException.
        /// </summary>
        public LicenseException(Exception inner) : base(inner.Message, inner) { }
    }

    /// <summary>
    /// Thrown for code 0, and also the default Error of a freshly constructed SparkLicense.
    /// </summary>
    public class LicenseMissingException : LicenseException
    {
        public LicenseMissingException() : base("License missing") { }
    }

    public class LicenseSetException : LicenseException
    {
        public LicenseSetException() : base("Error occured while setting the license on device") { }
    }
}
