/*
 * Decodes a BIOS battery charge-property reply into a BatteryProperty. Parse records the raw bytes
 * and error code. On success it reads the mode and limits from the advanced config struct,
 * capability bits from cbRes3, and custom limits from cbRes2. It then reads the allowable range,
 * granularity and location from cbRes4, and, when supported, the weekly schedule through
 * AdvancedChargeModeParser. Later steps overwrite earlier ones, so their order matters.
 */
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    internal static class BatteryPropertyParser
    {
        public static void Parse(this BatteryProperty dst, MarshalBiosData biosData)
        {
            uint ctReturnValue = 0;

            dst.RawBufferData = ByteMapper.StructToBytes(biosData);
            dst.Error = (ErrorEnum)biosData.tokenData.cbRes1;

            if (dst.Error == ErrorEnum.Success)
            {
                dst.CurrentChargeMode = (BatteryChargeModeEnum)(int)biosData.advanceBatteryConfig.m_nChargingMode;
                // These limits are provisional: in Custom mode they are replaced below by bytes
                // from cbRes2.
                dst.CurrentStartChargingLimit = (int)biosData.advanceBatteryConfig.m_nStartChrgLimit;
                dst.CurrentStopChargingLimit = (int)biosData.advanceBatteryConfig.m_nStopChrgLimit;

                ctReturnValue = biosData.tokenData.cbRes3;

                // Each capability is true only when every bit of its mask is present in cbRes3.
                dst.SupportsStandardChargingMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.StandardCharge);
                dst.SupportsExpressChargingMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.ExpressCharge);
                dst.SupportsPredominatelyAcChargingMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.PredominatelyAcUse);
                dst.SupportsAutoChargingMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.AutoMode);
                dst.SupportsCustomChargingMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.CustomMode);
                dst.SupportsPermanentLongLifeMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.PermanentLongLifeMode);
                dst.SupportsAdvancedChargingMode = IsSupported(ctReturnValue, BatteryInformationBitMasks.AdvancedChargeMode);

                // This is set on every successful reply, whichever capability bits came back.
                dst.IsChargeModeSupported = true;

                byte[] cbRes2 = BitConverter.GetBytes(biosData.tokenData.cbRes2);

                if (dst.CurrentChargeMode == BatteryChargeModeEnum.Custom)
                {
                    // Byte 0 of cbRes2 is not read here, and bytes 1 and 2 hold the start and stop
                    // limits.
                    dst.CurrentStartChargingLimit = (int)cbRes2[1];
                    dst.CurrentStopChargingLimit = (int)cbRes2[2];
                }

                byte[] cbRes4 = BitConverter.GetBytes(biosData.tokenData.cbRes4);

                if (dst.SupportsCustomChargingMode)
                {
                    // Without custom support, the allowable limits and granularity keep whatever
                    // values dst already held.
                    dst.AllowableStartChargingLimit = (int)cbRes4[0];
                    dst.AllowableStopChargingLimit = (int)cbRes4[1];
                    dst.Granularity = (int)cbRes4[2];
                }

                // Byte 3 is read whatever the custom flag says, and values above Mobile map to
                // Unexpected.
                if (cbRes4[3] > (byte)BatteryLocationEnum.Mobile)
                {
                    dst.Location = BatteryLocationEnum.Unexpected;
                }
                else
                {
                    dst.Location = (BatteryLocationEnum)(int)cbRes4[3];
                }

                if (dst.SupportsAdvancedChargingMode)
                {
                    // A new AdvancedChargeMode is created, so any earlier schedule on dst is
                    // replaced rather than merged.
                    dst.AdvancedChargeMode = new AdvancedChargeMode();
                    dst.AdvancedChargeMode.Parse(biosData.advanceBatteryConfig);
                }
            }
        }

        private static bool IsSupported(uint Capability, BatteryInformationBitMasks bitMask)
        {
            // Every bit of the mask is required, not just one: mask 0x6 with capability 0x2 gives
            // false.
            return (Capability & (uint)bitMask) == (uint)bitMask;
        }
    }
}
