/*
 * Decodes the hex text of a battery analytics read into eight tables of comma-separated decimal
 * values. GetBMUVersion reads the layout version from the unstripped header, and
 * GetBatteryAnalyticsRawData drops the header and the checksum after each packet. The
 * BreakRawDataIntoDecTables methods then cut the result into eight hex slices at fixed offsets for
 * layout 1 or 2. Finally, the ConvertTablesToDecimal methods read each slice as byte-swapped
 * 16-bit or 32-bit words. All methods are static and keep no state; the slicing offsets assume the
 * header and checksums are already removed, so the steps must run in that order on the same read.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BmuDataProcessing
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Class to convert raw BMU data
    /// </summary>
    /// ------------------------------------------------------------------------
    public class BmuRawDataProcessing
    {
        #region  Implementation
        /// <summary>
        /// returns BMU version: 1, if Version1, 2 if Version2, -1 if unknown
        /// </summary>
        /// <param name="rawData">Raw BMU data</param>
        /// <returns>BMU version from raw BMU data: 1, if Version1, 2 if Version2, -1 if unknown</returns>
        public static int GetBMUVersion(string rawData)
        {
            // Only these two exact versions map to a layout; build and revision are always zero in
            // the parsed version, so only the major and minor parts decide the result.
            Version v1 = new Version(1, 1, 0, 0);
            Version v2 = new Version(2, 0, 0, 0);

            // Positions 9 and 12 are counted in the string as received, spaces included, because
            // spaces are removed only later in GetBatteryAnalyticsRawData. Each two-character
            // field is read as a decimal number, so a field such as 0A throws FormatException.
            short revision = Convert.ToInt16(rawData.Substring(9,2));
            short majorMinor = Convert.ToInt16(rawData.Substring(12, 2));
            int build = 0;
            int extraFix = 0;

            Version rawVersion = new Version(majorMinor, revision, build, extraFix);

            if (rawVersion == v1) return 1;
            if (rawVersion == v2) return 2;

            // Any other pair, such as 02 at 12 and 01 at 9, gives -1, and GetTableDiffs then
            // treats it like version 2.
            return -1;
        }

        /// <summary>
        /// Gets raw bms data from the bms data returned by HWMonitor, i.e. everything after the 
        /// leading header. Removes XOR checksums as well.
        /// </summary>
        /// <param name="rawData">Raw BMU data in Hex</param>
        /// <returns>The data as a byte map string without spaces and XOR checksums</returns>
        public static string GetBatteryAnalyticsRawData(string rawData)
        {
            // Spaces are stripped before the offsets below are applied, so the 66 header
            // characters and the packet sizes count only hex digits.
            rawData = rawData.Replace(" ", string.Empty);

            // A string shorter than 66 characters after stripping makes Substring throw
            // ArgumentOutOfRangeException.
            string bytesRawData = rawData.Substring(66, rawData.Length - 66);

            int j = 0;
            string sb = "";

            // Remove XOR checksum
            for (int i = 0; i < bytesRawData.Length; i++)
            {
                // The data is read as packets of 64 characters: 58 data characters are kept, then
                // 6 checksum characters are skipped.
                if (j < 58)
                {
                    sb += bytesRawData[i].ToString();
                    j++;
                }
                else
                {
                    // Trace: characters 0 to 57 are kept while j climbs to 58. At i = 58 this
                    // branch sets i to 63, and the loop increment moves it to 64, so 58 to 63 are
                    // dropped and the next packet starts at 64. A final packet shorter than 58
                    // characters is kept whole.
                    i = i + 5; // 5 chars + 1 from the loop increment skip 6 checksum chars
                    j = 0; // Reset counter; this is a new data packet now.  
                }
            }

            // For example, 200 hex digits after the header yield 58 + 58 + 58 + 8 = 182 data
            // digits.
            return sb;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Breaks up raw data into 8 tables.
        /// </summary>
        /// <param name="rawData">Raw BMU data in Hex</param>
        /// <returns>8 tables as byte map string</returns>
        /// ------------------------------------------------------------------------
        public static List<string> BreakRawDataIntoDecTables(string rawData)
        {
            /*  Break the data up into tables; length is for hex, 2 hex digits = 1 byte */

            List<string> bmuData = new List<string>()
            {
                rawData.Substring(0,7 * 8 * 2), // Table 0   7 * 8 * 2 = 112  Hex digits. 
                rawData.Substring(112,3 * 8 * 2 * 2), // Table 1 3 * 8 * 2 * 2 = 96   Hex digits
                rawData.Substring(208,2 * 25 * 2), // Table 2
                rawData.Substring(308,2 * 25 * 2), // Table 3
                rawData.Substring(408,12 * 2), // Table 4
                rawData.Substring(432,7 * 2 * 2), // Table 5
                rawData.Substring(460,4 * 15 * 2), // Table 6
                rawData.Substring(580,10 * 2 * 2), // Table 7
            };

            // Each slice starts where the previous one ends (0, 112, 208, 308, 408, 432, 460,
            // 580), and the last ends at 620. The input therefore needs at least 620 hex digits or
            // Substring throws, and any digits beyond 620 are ignored. The slices are still hex
            // text; ConvertTablesToDecimal does the decimal conversion.
            return bmuData;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Breaks up raw data into 8 tables.
        /// </summary>
        /// <param name="rawData">Raw BMU data in Hex</param>
        /// <returns>8 tables as byte map string</returns>
        /// ------------------------------------------------------------------------
        public static List<string> BreakRawDataIntoDecTablesV2(string rawData)
        {
            /*  Break the data up into tables; length is for hex, 2 hex digits = 1 byte */

            List<string> bmuData = new List<string>()
            {
                rawData.Substring(0,8 * 8 * 2 * 2), // Table 0   8 * 8 * 2 * 2 = 256  Hex digits. 
                rawData.Substring(256,8 * 8 * 2 * 2 - 36), // Table 1 8 * 8 * 2 * 2 - 36 = 220   Hex digits
                rawData.Substring(476,4 * 18 * 2), // Table 2
                rawData.Substring(620,4 * 18 * 2), // Table 3
                rawData.Substring(764,12 * 2 * 1), // Table 4
                rawData.Substring(788,7 * 2 * 2 * 1), // Table 5
                rawData.Substring(816,4 * 15 * 2), // Table 6
                rawData.Substring(936,15 * 2 * 2), // Table 7
            };

            // Layout 2 slices are contiguous at 0, 256, 476, 620, 764, 788, 816 and 936 and end at
            // 996, so the input needs at least 996 hex digits; the second slice is 36 digits
            // shorter than the first.
            return bmuData;
        }

        /// <summary>
        /// Converts 8 tables to unsigned int.
        /// </summary>
        /// <param name="tables">Converts 8 tables to array of Uint</param>
        /// <returns>An array encoding 8 tables after conversion from Hex to Uint</returns>
        public static List<string> ConvertTablesToDecimal(List<string> tables)
        {
            // The tables are read by their position in the list, so they must come from
            // BreakRawDataIntoDecTables in its order; entries past index 7 match no case and are
            // dropped.
            List<string> decimalTables = new List<string>();
            for (int i = 0; i < tables.Count; i++)
            {
                // The case for each index fixes which word sizes its table uses, so changing a
                // slice length in BreakRawDataIntoDecTables needs the matching loop bounds here
                // changed too.
                switch (i)
                {
                    case 0:
                        string decimalTable0 = String.Empty;
                        // The first 80 hex digits of table 0 are twenty 16-bit values of four
                        // digits each. The next loop reads the remaining 32 digits as four 32-bit
                        // values of eight digits each, so all 112 digits are used and the table
                        // yields 24 numbers.
                        for (int startLocation = 0; startLocation < (10 * 8); startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable0 += unsignedShort + ",";
                        }
                        // Max discharge current is 32 bit So we have to treat it differently.
                        for (int startLocation = (10 * 8); startLocation < (14 * 8); startLocation += 8)
                        {
                            uint unsignedInt =
                                BmuRawDataProcessing.ConvertStringToUint32(tables[i], startLocation);
                            decimalTable0 += unsignedInt + ",";
                        }

                        decimalTable0 = decimalTable0.TrimEnd(',');
                        decimalTables.Add(decimalTable0);
                        break;
                    case 1:
                        string decimalTable1 = String.Empty;
                        // Table 1 (96 digits) is read as twelve 16-bit values, then four 32-bit
                        // values from digit 48 to 80, then four more 16-bit values up to digit 96,
                        // giving 20 numbers.
                        for (int startLocation = 0; startLocation < (6 * 8); startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable1 += unsignedShort + ",";
                        }
                        // Max discharge current is 32 bit So we have to treat it differently.
                        for (int startLocation = (6 * 8); startLocation < (10 * 8); startLocation += 8)
                        {
                            uint unsignedInt =
                                BmuRawDataProcessing.ConvertStringToUint32(tables[i], startLocation);
                            decimalTable1 += unsignedInt + ",";
                        }
                        for (int startLocation = (10 * 8); startLocation < (12 * 8); startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable1 += unsignedShort + ",";
                        }

                        decimalTable1 = decimalTable1.TrimEnd(',');
                        decimalTables.Add(decimalTable1);
                        break;
                    case 2:
                        string decimalTable2 = String.Empty;
                        // Tables 2 and 3 are 100 digits each and give 25 16-bit values; tables 4,
                        // 5 and 6 give 6, 7 and 30 values.
                        for (int startLocation = 0; startLocation < (25 * 4); startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable2 += unsignedShort + ",";
                        }

                        decimalTable2 = decimalTable2.TrimEnd(',');
                        decimalTables.Add(decimalTable2);
                        break;
                    case 3:
                        string decimalTable3 = String.Empty;
                        for (int startLocation = 0; startLocation < (25 * 4); startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable3 += unsignedShort + ",";
                        }

                        decimalTable3 = decimalTable3.TrimEnd(',');
                        decimalTables.Add(decimalTable3);
                        break;
                    case 4:
                        string decimalTable4 = String.Empty;
                        for (int startLocation = 0; startLocation < 6 * 4; startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable4 += unsignedShort + ",";
                        }

                        decimalTable4 = decimalTable4.TrimEnd(',');
                        decimalTables.Add(decimalTable4);
                        break;
                    case 5:
                        string decimalTable5 = String.Empty;
                        for (int startLocation = 0; startLocation < 7 * 4; startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable5 += unsignedShort + ",";
                        }

                        decimalTable5 = decimalTable5.TrimEnd(',');
                        decimalTables.Add(decimalTable5);
                        break;
                    case 6:
                        string decimalTable6 = String.Empty;
                        for (int startLocation = 0; startLocation < 30 * 4; startLocation += 4)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable6 += unsignedShort + ",";
                        }

                        decimalTable6 = decimalTable6.TrimEnd(',');
                        decimalTables.Add(decimalTable6);
                        break;
                    case 7:
                        string decimalTable7 = String.Empty;
                        // Table 7 steps by four digits across 40, giving ten 16-bit values.
                        for (int startLocation = 0; startLocation < 2 * 5 * 2 * 2; startLocation += 2 * 2)
                        {
                            ushort unsignedShort =
                                BmuRawDataProcessing.ConvertStringToUint16(tables[i], startLocation);
                            decimalTable7 += unsignedShort + ",";
                        }

                        decimalTable7 = decimalTable7.TrimEnd(',');
                        decimalTables.Add(decimalTable7);
                        break;

                }
            }

            // The returned list has one entry per input table, up to eight; GetTableDiffs relies
            // on index 6 holding the 30-value table.
            return decimalTables;
        }

        /// <summary>
        /// Converts 8 tables to unsigned int.
        /// </summary>
        /// <param name="tables">Converts 8 tables to array of Uint</param>
        /// <returns>An array encoding 8 tables after conversion from Hex to Uint</returns>
        public static List<string> ConvertTablesToDecimalV2(List<string> tables)
        {
            List<string> decimalTables = new List<string>();
            // Layout 2 follows the same pattern with wider tables, and every slice from
            // BreakRawDataIntoDecTablesV2 is consumed to its last digit.
            for (int i = 0; i < tables.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        string decimalTable0 = String.Empty;
                        // Table 0 (256 digits) gives 48 16-bit values from the first 192 digits
                        // and eight 32-bit values from the last 64, 56 numbers in all.
                        for (int startLocation = 0; startLocation < (6 * 8 * 2 * 2); startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable0 += unsignedShort + ",";
                        }
                        // Max discharge current is 32 bit So we have to treat it differently.
                        for (int startLocation = (6 * 8 * 2 * 2); startLocation < (8 * 8 * 2 * 2); startLocation += 8)
                        {
                            uint unsignedInt = ConvertStringToUint32(tables[i], startLocation);
                            decimalTable0 += unsignedInt + ",";
                        }

                        decimalTable0 = decimalTable0.TrimEnd(',');
                        decimalTables.Add(decimalTable0);
                        break;
                    case 1:
                        string decimalTable1 = String.Empty;
                        // Table 1 (220 digits) gives 32 16-bit values up to digit 128, seven
                        // 32-bit values up to 184, and nine 16-bit values up to 220, 48 numbers in
                        // all.
                        for (int startLocation = 0; startLocation < (16 * 2 * 2 * 2); startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable1 += unsignedShort + ",";
                        }
                        // Max discharge current is 32 bit So we have to treat it differently.
                        for (int startLocation = (16 * 2 * 2 * 2); startLocation < (23 * 8); startLocation += 8)
                        {
                            uint unsignedInt = ConvertStringToUint32(tables[i], startLocation);
                            decimalTable1 += unsignedInt + ",";
                        }
                        for (int startLocation = (23 * 8); startLocation < (55 * 4); startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable1 += unsignedShort + ",";
                        }

                        decimalTable1 = decimalTable1.TrimEnd(',');
                        decimalTables.Add(decimalTable1);
                        break;
                    case 2:
                        string decimalTable2 = String.Empty;
                        // Tables 2 and 3 give 36 values each. Tables 4 to 6 give 6, 7 and 30
                        // values as in layout 1, which keeps index 6 at 30 values for
                        // ProcessTable5.
                        for (int startLocation = 0; startLocation < (36 * 4); startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable2 += unsignedShort + ",";
                        }

                        decimalTable2 = decimalTable2.TrimEnd(',');
                        decimalTables.Add(decimalTable2);
                        break;
                    case 3:
                        string decimalTable3 = String.Empty;
                        for (int startLocation = 0; startLocation < (36 * 4); startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable3 += unsignedShort + ",";
                        }

                        decimalTable3 = decimalTable3.TrimEnd(',');
                        decimalTables.Add(decimalTable3);
                        break;
                    case 4:
                        string decimalTable4 = String.Empty;
                        for (int startLocation = 0; startLocation < 6 * 4; startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable4 += unsignedShort + ",";
                        }

                        decimalTable4 = decimalTable4.TrimEnd(',');
                        decimalTables.Add(decimalTable4);
                        break;
                    case 5:
                        string decimalTable5 = String.Empty;
                        for (int startLocation = 0; startLocation < 7 * 4; startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable5 += unsignedShort + ",";
                        }

                        decimalTable5 = decimalTable5.TrimEnd(',');
                        decimalTables.Add(decimalTable5);
                        break;
                    case 6:
                        string decimalTable6 = String.Empty;
                        for (int startLocation = 0; startLocation < 30 * 4; startLocation += 4)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable6 += unsignedShort + ",";
                        }

                        decimalTable6 = decimalTable6.TrimEnd(',');
                        decimalTables.Add(decimalTable6);
                        break;
                    case 7:
                        string decimalTable7 = String.Empty;
                        // Table 7 gives 15 values from its 60 digits.
                        for (int startLocation = 0; startLocation < 15 * 2 * 2; startLocation += 2 * 2)
                        {
                            ushort unsignedShort = ConvertStringToUint16(tables[i], startLocation);
                            decimalTable7 += unsignedShort + ",";
                        }

                        decimalTable7 = decimalTable7.TrimEnd(',');
                        decimalTables.Add(decimalTable7);
                        break;

                }
            }

            return decimalTables;
        }

        /// <summary>
        /// Converts a string to unsigned short
        /// </summary>
        /// <param name="numsToConvert"></param>
        /// <param name="startingLocationInString"></param>
        /// <returns></returns>
        private static int ConvertStringToByte(string numsToConvert, int startingLocationInString)
        {
            var bytes = BitConverter.GetBytes((short)Convert.ToByte(numsToConvert.Substring(startingLocationInString, 4), 16));
            Array.Reverse(bytes, 0, bytes.Length);
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Converts a string to unsigned short
        /// </summary>
        /// <param name="numsToConvert"></param>
        /// <param name="startingLocationInString"></param>
        /// <returns></returns>
        private static ushort ConvertStringToUint16(string numsToConvert, int startingLocationInString)
        {
            // The four hex digits are parsed as a big-endian number, and its two bytes are then
            // reversed, which swaps the byte order whatever the machine's endianness: 3412 becomes
            // 0x1234, or 4660.
            var bytes = BitConverter.GetBytes(Convert.ToUInt16(numsToConvert.Substring(startingLocationInString, 4), 16));
            Array.Reverse(bytes, 0, bytes.Length);
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Converts a string to unisgned int
        /// </summary>
        /// <param name="numsToConvert"></param>
        /// <param name="startingLocationInString"></param>
        /// <returns></returns>
        private static uint ConvertStringToUint32(string numsToConvert, int startingLocationInString)
        {
            // The same swap is done over four bytes: 78563412 becomes 0x12345678, or 305419896.
            var bytes = BitConverter.GetBytes(Convert.ToUInt32(numsToConvert.Substring(startingLocationInString, 8), 16));
            Array.Reverse(bytes, 0, bytes.Length);
            return BitConverter.ToUInt32(bytes, 0);
        }

        #endregion
    }
}
