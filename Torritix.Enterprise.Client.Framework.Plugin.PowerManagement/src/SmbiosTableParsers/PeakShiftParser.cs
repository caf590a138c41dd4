using System;
using System.Linq;
using System.Text;
using Torritix.Enterprise.Client.Framework.BiosIntf;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    using Contract = Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

    /// <summary>
    /// Class to handle Peak Shift Parsing.
    /// </summary>
    internal static class PeakShiftParser
    {
        /// <summary>
        /// Extension method to parse the raw data as defined by the BIOS interface
        /// and update information to the API structure.
        /// </summary>
        /// <param name="dst">Target data structure to parse the raw data into.</param>
        /// <param name="biosData">Buffer obtained from the BIOS.</param>
        public static void Parse(this Contract.PeakShift dst, MarshalBiosData biosData)
        {
            // The whole marshalled buffer is kept as bytes before any field is decoded, so it
            // holds exactly what the firmware returned.
            dst.RawBufferData = Bios.ByteMapper.StructToBytes(biosData);

            // Example: 0x41424344 becomes "AB.CD". The four bytes are reversed into
            // most-significant-first characters and a dot goes after the second. Zero bytes stay
            // in the string as '\0' characters.
            dst.Version = VersionUintToString(biosData.peakShiftConfig.Version);
            // The status code is cast without a range check, so unknown codes appear as undefined
            // enum values.
            dst.Error = (Contract.ErrorEnum)biosData.tokenData.cbRes1;
            dst.Enabled = Convert.ToBoolean(biosData.peakShiftConfig.m_bIsPSEnabled);
            dst.BatteryThreshold = biosData.peakShiftConfig.m_nPSThreshold;
            dst.UpperThreshold = biosData.peakShiftConfig.m_nMaxPSThreshold;
            dst.LowerThreshold = biosData.peakShiftConfig.m_nMinPSThreshold;

            // Each day's uint packs start, end and charge bytes in its low three bytes. The top
            // byte is ignored.
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Sunday], biosData.peakShiftConfig.SunPeakShiftHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Monday], biosData.peakShiftConfig.MonPeakShiftHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Tuesday], biosData.peakShiftConfig.TuePeakShiftHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Wednesday], biosData.peakShiftConfig.WedPeakShiftHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Thursday], biosData.peakShiftConfig.ThuPeakShiftHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Friday], biosData.peakShiftConfig.FriPeakShiftHours);
            ParseFromBiosIntfHours(dst.DailySettings[DayOfWeek.Saturday], biosData.peakShiftConfig.SatPeakShiftHours);
        }

        /// <summary>
        /// Extension method to obtain the BIOS interface structure that defines how the API
        /// data to should be formatted.
        /// </summary>
        /// <param name="src">Source data structure to parse from.</param>
        /// <returns>PeakShiftConfig object that matches BIOS interface definition</returns>
        public static PeakShiftConfig ToBiosIntfStruct(this Contract.PeakShift src, int battNumber)
        {
            // Only BatteryThreshold is written back. Upper and lower thresholds are not set here,
            // so they keep the struct's default values.
            return new PeakShiftConfig()
            {
                m_nBatteryCommand = 1,
                m_nBatteryNumber = (byte)battNumber,
                m_bIsPSEnabled = Convert.ToByte(src.Enabled),
                m_nPSThreshold = (byte)src.BatteryThreshold,
                Version = StringToUint(src.Version),

                SunPeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Sunday]),
                MonPeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Monday]),
                TuePeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Tuesday]),
                WedPeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Wednesday]),
                ThuPeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Thursday]),
                FriPeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Friday]),
                SatPeakShiftHours = ConvertToBiosIntfHours(src.DailySettings[DayOfWeek.Saturday])
            };
        }

        /// <summary>
        /// Converts the EC Version number into a string.
        /// </summary>
        /// <param name="version">Version number stored as uint</param>
        /// <returns>String representation of version</returns>
        private static string VersionUintToString(uint version)
        {
            StringBuilder sb = new StringBuilder();
            byte[] bytes = BitConverter.GetBytes(version);
            foreach (byte b in bytes)
            {
                // Since BitConverter produces a little-endian array, we have to insert the bytes in 
                // reverse order so our result string will be in big endian format (matching the 
                // way tables are generally read from left to write and how we normally read the result).
                sb.Insert(0, (char)b);
            }

            sb.Insert(2, '.');
            return sb.ToString();
        }

        /// <summary>
        /// Converts the EC Version number into a uint.
        /// </summary>
        /// <param name="version">Version number stored as string</param>
        /// <returns>Integer representation of version</returns>
        private static uint StringToUint(string version)
        {
            // This is the inverse of VersionUintToString: "AB.CD" gives 0x41424344. Every dot is
            // skipped. With more than four other characters, the earliest are shifted out of the
            // uint. A null version throws ArgumentNullException, and non-ASCII characters become
            // '?'.
            uint val = 0;
            byte[] bytes = Encoding.ASCII.GetBytes(version);
            foreach (byte b in bytes)
            {
                if (b != '.')
                {
                    val = (val << 8) + b;
                }
            }
            return val;
        }

        /// <summary>
        /// Convert uint value to Start/End/Charge hours.
        /// </summary>
        /// <param name="dst">API data structure to be updated.</param>
        /// <param name="hours">Hour data to be updated (obtained from biosIntf structure)</param>
        internal static void ParseFromBiosIntfHours(this Contract.PeakShiftDailySettings dst, uint hours)
        {
            byte[] bytes = Bios.ByteMapper.StructToBytes(hours);
            dst.StartTime.FromByte(bytes[0]);
            dst.EndTime.FromByte(bytes[1]);
            dst.ChargeTime.FromByte(bytes[2]);
        }

        /// <summary>
        /// Converts 3 sets of hours and minutes into a uint for the BIOS interface stucture.
        /// </summary>
        /// <param name="day">Data to be converted</param>
        /// <returns>uint in BIOS interface format</returns>
        private static uint ConvertToBiosIntfHours(this Contract.PeakShiftDailySettings day)
        {
            // The byte order must match ParseFromBiosIntfHours. On a little-endian machine, start
            // 0x08, end 0x12 and charge 0x16 give 0x00161208. The top byte is always 0.
            byte[] hoursBytes = new byte[]
            {
                day.StartTime.ToByte(),
                day.EndTime.ToByte(),
                day.ChargeTime.ToByte(),
                0
            };

            return BitConverter.ToUInt32(hoursBytes, 0);
        }
    }
}
