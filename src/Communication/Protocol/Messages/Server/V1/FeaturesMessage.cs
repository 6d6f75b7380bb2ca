/*
 * Decodes a feature reply into one PartnerFeatures object, or builds one from explicit values.
 * Field 0 decides everything: when it is "0", only Valid is set to false and every other member
 * keeps its default, so a one-field reply is enough. Otherwise fields 1 to 28 are read at fixed
 * positions. They are grouped into timing, injector, powerjet and powervalve blocks, each holding
 * an enable flag, a count and read and write masks, followed by the extra function flags, the
 * aperture percent and the pin default type.
 */
using System;

using TalmeLia.Models.State;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class FeaturesMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public FeaturesMessage(string[] p) {
            PartnerFeatures f = new();

            // Any text other than "0" counts as true, so "00" or an empty field also marks the
            // features valid; the same rule applies to every flag below.
            f.Valid = p[0] != "0";
            if (f.Valid) {
                // A valid reply must supply 29 fields, indices 0 to 28; a shorter array throws
                // IndexOutOfRangeException partway through, before Features is assigned.
                f.PartnerId = ushort.Parse(p[1]);
                f.VariantId = ushort.Parse(p[2]);
                f.EnableMode = p[3] != "0";
                f.EnableBle = p[4] != "0";
                f.EnableConfigWrite = p[5] != "0";
                f.TimingMapsCount = uint.Parse(p[6]);
                // Each read or write mask arrives as one unsigned integer and is expanded by
                // Utils.UIntToBoolArray into a bool array.
                f.EnabledTimingMapsRead = Utils.UIntToBoolArray(uint.Parse(p[7]));
				f.EnabledTimingMapsWrite = Utils.UIntToBoolArray(uint.Parse(p[8]));
                f.EnableInjector = p[9] != "0";
                f.InjectorMapsCount = uint.Parse(p[10]);
                f.EnabledInjectorMapsRead = Utils.UIntToBoolArray(uint.Parse(p[11]));
				f.EnabledInjectorMapsWrite = Utils.UIntToBoolArray(uint.Parse(p[12]));
				f.EnablePowerjet = p[13] != "0";
                f.PowerjetMapsCount = uint.Parse(p[14]);
                f.EnabledPowerjetMapsRead = Utils.UIntToBoolArray(uint.Parse(p[15]));
                f.EnabledPowerjetMapsWrite = Utils.UIntToBoolArray(uint.Parse(p[16]));
                f.EnablePowervalve = p[17] != "0";
				f.PowervalveMapsCount = uint.Parse(p[18]);
				f.EnabledPowervalveMapsRead = Utils.UIntToBoolArray(uint.Parse(p[19]));
				f.EnabledPowervalveMapsWrite = Utils.UIntToBoolArray(uint.Parse(p[20]));

                f.EnableMultiPurposePin = p[21] != "0";
				f.EnableQuickShift = p[22] != "0";
				f.EnableMapSwitch = p[23] != "0";
				f.EnableMapJump = p[24] != "0";
				f.EnableLogger = p[25] != "0";
				f.EnableRuntimeReset = p[26] != "0";

                // Parsed as a signed int; no range check is applied here, so any integer value
                // passes through unchanged.
                f.PowerValveMaxAperturePercent = int.Parse(p[27]);

                // Enum.Parse accepts either a member name or a numeric string; a number with no
                // matching member still yields that value cast to the enum, while an unknown name
                // throws ArgumentException.
                f.MultiPurposePinDefaultType = (MultiPurposePinFunctionType)Enum.Parse(typeof(MultiPurposePinFunctionType), p[28]);
            }
            Features = f;
        }

        public FeaturesMessage(
            bool valid,
            ushort partnerId,
            ushort variantId,
            bool enableMode,
            bool enableBle,
            bool enableConfigWrite,
            uint timingMapsCount,
            bool[] enabledTimingMapsRead,
            bool[] enabledTimingMapsWrite,
            bool enableInjector,
            uint injectorMapsCount,
			bool[] enabledInjectorMapsRead,
			bool[] enabledInjectorMapsWrite,
			bool enablePowerjet,
            uint powerjetMapsCount,
			bool[] enabledPowerjetMapsRead,
			bool[] enabledPowerjetMapsWrite,
			bool enablePowervalve,
            uint powervalveMapsCount,
			bool[] enabledPowervalveMapsRead,
			bool[] enabledPowervalveMapsWrite,
            bool enableMultiPurposePin,
            bool enableQuickShift,
            bool enableMapSwitch,
            bool enableMapJump,
            bool enableLogger,
            bool enableRuntimeReset,
            int powerValveMaxAperturePercent,
            MultiPurposePinFunctionType multiPurposePinDefaultType) {
            // Unlike the parsing constructor, this sets every member regardless of valid, so a
            // false Valid can still come with populated values.
            Features = new() {
                Valid = valid,
                PartnerId = partnerId,
                VariantId = variantId,
                EnableMode = enableMode,
                EnableBle = enableBle,
                EnableConfigWrite = enableConfigWrite,
                TimingMapsCount = timingMapsCount,
                EnabledTimingMapsRead = enabledTimingMapsRead,
                EnabledTimingMapsWrite = enabledTimingMapsWrite,
				EnableInjector = enableInjector,
				InjectorMapsCount = injectorMapsCount,
				EnabledInjectorMapsRead = enabledInjectorMapsRead,
				EnabledInjectorMapsWrite = enabledInjectorMapsWrite,
				EnablePowerjet = enablePowerjet,
				PowerjetMapsCount = powerjetMapsCount,
				EnabledPowerjetMapsRead = enabledPowerjetMapsRead,
				EnabledPowerjetMapsWrite = enabledPowerjetMapsWrite,
				EnablePowervalve = enablePowervalve,
				PowervalveMapsCount = powervalveMapsCount,
				EnabledPowervalveMapsRead = enabledPowervalveMapsRead,
				EnabledPowervalveMapsWrite = enabledPowervalveMapsWrite,
                EnableMultiPurposePin = enableMultiPurposePin,
                EnableQuickShift = enableQuickShift,
                EnableMapSwitch = enableMapSwitch,
                EnableMapJump = enableMapJump,
                EnableLogger = enableLogger,
                EnableRuntimeReset = enableRuntimeReset,
                PowerValveMaxAperturePercent = powerValveMaxAperturePercent,
                MultiPurposePinDefaultType = multiPurposePinDefaultType
            };
        }

        public PartnerFeatures Features { get; }
    }
}
