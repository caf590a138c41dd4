/*
 * Decodes a BIOS battery-health reply into a BatteryHealth. Parse stores the raw bytes and the
 * error code first. Only when cbRes1 reports success does it unpack three result words byte by
 * byte: cbRes2 holds status, AC line, option bits and failure code; cbRes3 holds charge, power
 * flags, health state and health percentage; the low 16 bits of cbRes4 hold charge time.
 * Out-of-range bytes for status, AC line and health map to UnexpectedError instead of an unnamed
 * enum value.
 */
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    internal static class BatteryHealthParser
    {
        #region Token data byte offsets

        /// <summary>
        /// SMBIOS specification
        /// </summary>
        private const int INDEX_BATTERY_STATUS = 0;
        private const int INDEX_AC_LINE_STATUS = 1;
        private const int INDEX_BATTERY_OPTIONS = 2;
        private const int INDEX_PERMANENT_FAILURE = 3;

        /// <summary>
        /// DSIS specification
        /// </summary>
        private const int INDEX_CHARGE_REMAINING = 0;
        /// <summary>
        /// These offsets index the bytes of cbRes3, while the offsets above index cbRes2, so both
        /// sets restart at 0.
        /// </summary>
        private const int INDEX_BATTERY_FLAG = 1;
        private const int INDEX_HEALTH_INFORMATION = 2;
        private const int INDEX_HEALTH_PERCENTAGE = 3;

        #endregion

        public static void Parse(this BatteryHealth dst, MarshalBiosData biosData)
        {
            dst.RawBufferData = ByteMapper.StructToBytes(biosData);
            // Error is set on every call, so a failed reply still carries its code while every
            // other field of dst is left untouched.
            dst.Error = (ErrorEnum)biosData.tokenData.cbRes1;

            if (dst.Error == ErrorEnum.Success)
            {
                //
                // cbRes2
                //
                byte[] cbRes2 = BitConverter.GetBytes(biosData.tokenData.cbRes2);

                // Battery Status
                if (cbRes2[INDEX_BATTERY_STATUS] > (byte)BatteryStatusEnum.NotSupported)
                {
                    // Any byte above NotSupported is not a defined status, so it is folded into
                    // UnexpectedError.
                    dst.Status = BatteryStatusEnum.UnexpectedError;
                }
                else
                {
                    dst.Status = (BatteryStatusEnum)cbRes2[INDEX_BATTERY_STATUS];
                }

                // AC Line Status
                if (cbRes2[INDEX_AC_LINE_STATUS] > (int)AcLineStatusEnum.NotSupported)
                {
                    dst.AcLineStatus = AcLineStatusEnum.UnexpectedError;
                }
                else
                {
                    dst.AcLineStatus = (AcLineStatusEnum)cbRes2[INDEX_AC_LINE_STATUS];
                }

                // Both flags test the same options byte with different masks, so either, both or
                // neither can be true.
                dst.HealthInformationAvailable = (cbRes2[INDEX_BATTERY_OPTIONS] & SmbiosTables.SmbiosTablePortableBattery.WARN_BATTERY_HEALTH.HEALTH) != 0;
                dst.FailureInformationAvailable = (cbRes2[INDEX_BATTERY_OPTIONS] & SmbiosTables.SmbiosTablePortableBattery.WARN_BATTERY_HEALTH.FAILURE) != 0;

                // A failure byte above Other leaves FailureInformation unchanged, unlike the other
                // enum fields, which fall back to an error value.
                if (cbRes2[INDEX_PERMANENT_FAILURE] <= (byte)BatteryFailureCodeEnum.Other)
                {
                    dst.FailureInformation = (BatteryFailureCodeEnum)cbRes2[INDEX_PERMANENT_FAILURE];
                }

                //
                // cbRes3
                //
                byte[] cbRes3 = BitConverter.GetBytes(biosData.tokenData.cbRes3);

                dst.ChargeRemainingPercentage = cbRes3[INDEX_CHARGE_REMAINING]; // Percentages cannot be larger than 100.

                // Each power flag is a separate bit of one byte and is tested on its own, so for
                // example charging and low can both be true.
                dst.FlagHigh = (cbRes3[INDEX_BATTERY_FLAG] & BatteryHealth.POWER_HIGH) != 0;
                dst.FlagLow = (cbRes3[INDEX_BATTERY_FLAG] & BatteryHealth.POWER_LOW) != 0;
                dst.FlagCritical = (cbRes3[INDEX_BATTERY_FLAG] & BatteryHealth.POWER_CRITICAL) != 0;
                dst.FlagCharging = (cbRes3[INDEX_BATTERY_FLAG] & BatteryHealth.POWER_CHARGING) != 0;
                dst.FlagNoBatteryInstalled = (cbRes3[INDEX_BATTERY_FLAG] & BatteryHealth.POWER_NO_BATTERY) != 0;

                if (cbRes3[INDEX_HEALTH_INFORMATION] > (byte)BatteryHealthEnum.RequiresFurtherDiagnostic)
                {
                    dst.HealthInformation = BatteryHealthEnum.UnexpectedError;
                }
                else
                {
                    dst.HealthInformation = (BatteryHealthEnum)cbRes3[INDEX_HEALTH_INFORMATION];
                }

                dst.HealthAsPercentage = cbRes3[INDEX_HEALTH_PERCENTAGE]; // Percentages cannot be larger than 100.

                //
                // cbRes4
                //
                ushort cbRes4 = (ushort)(biosData.tokenData.cbRes4 & 0xFFFF); // cbRes4[1] will hold the higher 16 bit of the parameter

                // 0xFFFF marks unknown battery life, but the next two lines still decode it,
                // giving Hours and a remaining time of 32767.
                dst.BatteryLifeUnknown = (cbRes4 == 0xFFFF);

                // Bit 15 selects the unit and bits 0 to 14 hold the amount. For example, 0x803C
                // gives Hours with 60, and 0x003C gives Minutes with 60.
                dst.ChargeTimeUnit = (cbRes4 & (0x1 << 15)) == 0 ? BatteryChargeTimeUnitEnum.Minutes : BatteryChargeTimeUnitEnum.Hours; // 1-bit minutes/hours flag, 15-bit data
                dst.ChargeTimeRemaining = cbRes4 & 0x7FFF; // First 15-bit
            }
        }
    }
}
