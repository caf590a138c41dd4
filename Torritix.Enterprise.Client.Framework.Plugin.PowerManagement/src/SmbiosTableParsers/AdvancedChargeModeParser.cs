using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    internal static class AdvancedChargeModeParser
    {
        public static void Parse(this AdvancedChargeMode dst, AdvanceBatteryConfig advanceBatteryConfig)
        {
            dst.RawBufferData = ByteMapper.StructToBytes(advanceBatteryConfig);
            dst.Version = VersionUintToString(advanceBatteryConfig.Version);

            // Fills in any missing weekday so that the fixed indexing below never throws
            // KeyNotFoundException.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                if (!dst.DailySettings.ContainsKey(day))
                {
                    dst.DailySettings.Add(day, new AdvancedChargeModeDailySettings(day));
                }
            }

            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Sunday], advanceBatteryConfig.SunWorkingHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Monday], advanceBatteryConfig.MonWorkingHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Tuesday], advanceBatteryConfig.TueWorkingHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Wednesday], advanceBatteryConfig.WedWorkingHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Thursday], advanceBatteryConfig.ThuWorkingHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Friday], advanceBatteryConfig.FriWorkingHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Saturday], advanceBatteryConfig.SatWorkingHours);
        }

        /// <summary>
        /// The caller's DailySettings must contain all seven days; a missing day throws
        /// KeyNotFoundException.
        /// </summary>
        public static AdvanceBatteryConfig ToBiosIntfStruct(this AdvancedChargeMode src, int battNumber, BatteryChargingModeEnum mode)
        {
            return new AdvanceBatteryConfig()
            {
                m_nBatteryCommand = 0,// Set Battery Config
                m_nBatteryNumber = (byte)battNumber,
                m_nChargingMode = (byte)mode,
                Version = StringToUint32(src.Version),
                SunWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Sunday]),
                MonWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Monday]),
                TueWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Tuesday]),
                WedWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Wednesday]),
                ThuWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Thursday]),
                FriWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Friday]),
                SatWorkingHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Saturday]),
            };
        }

        private static string VersionUintToString(uint version)
        {
            StringBuilder sb = new StringBuilder();

            // The bytes are inserted at the front so that the most significant byte comes first.
            // For example, 0x56323031 becomes "V201".
            foreach (byte c in BitConverter.GetBytes(version))
            {
                sb.Insert(0, (char)c); //insert at 0 for reversed order
            }

            // The first 2 bytes are the default value 'V', '2'
            // Make version value to 2.X
            sb.Insert(2, '.');

            return sb.ToString();
        }

        /// <summary>
        /// Convert the 3 bytes version to uint32
        /// </summary>
        /// <param name="version">The 3 bytes version string</param>
        /// <returns>The converted uint32</returns>
        private static uint StringToUint32(string version)
        {
            uint ret = 0;

            for (int i = 0, j = 0; i < Marshal.SizeOf(typeof(uint)) && j < version.Length; j++)
            {
                char c = version.Substring(j, 1).ToCharArray()[0];
                if (c != '.')
                {
                    ret = ret << 8;
                    // Casting to byte keeps only the low 8 bits of each character.
                    ret += (byte)c;
                    i++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Parse the beginning of day and work period from the hours value
        /// </summary>
        /// <param name="dst">The AdvancedChargeModeDailySettings instance to be set</param>
        /// <param name="hours">The value to be parsed from</param>
        internal static void ParseFromBiosIntfHours(this AdvancedChargeModeDailySettings dst, uint hours)
        {
            // Byte 0 is the start of the day and byte 1 is the work period. The upper two bytes
            // are ignored.
            byte[] value = ByteMapper.StructToBytes(hours);

            dst.BeginningOfDay.FromByte(value[0]);
            dst.WorkPeriod.FromByte(value[1]);
        }

        /// <summary>
        ///  Convert the beginning of day and work period from AdvancedChargeModeDailySettings to BiosIntf hours format
        /// </summary>
        /// <param name="day">The AdvancedChargeModeDailySettings to be converted from</param>
        /// <returns>The BiosIntf hours format representation of the Beginning of day and Work period</returns>
        private static uint ConvertToBiosIntfHours(this AdvancedChargeModeDailySettings day)
        {
            // The upper two bytes are written as zero, in the same layout that
            // ParseFromBiosIntfHours reads.
            return BitConverter.ToUInt32(new byte[] { day.BeginningOfDay.ToByte(), day.WorkPeriod.ToByte(), 0, 0 }, 0);
        }
    }
}
