/*
 * Turns a raw hex BMU read into comma-separated decimal tables and, when a previous read is
 * supplied, into per-cell increases against it. GetTableDiffs drives the data through
 * BmuRawDataProcessing in this order: version check, checksum removal, slicing and decimal
 * conversion. It then condenses table index 6 with ProcessTable5 and compares the result with
 * compareTables. On every call that gets past the empty checks, it writes the detected version to
 * PersistentSettings.Batman3Version, and it refuses to diff when that version differs from the one
 * stored before. An empty lastTableData list yields false with no output, while a list whose first
 * element is empty yields the new tables without diffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Plugin.Battery;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery.BmuDataProcessing
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Class to convert, compare BMU data
    /// </summary>
    /// ------------------------------------------------------------------------
    public class BmuDataTransform
    {
        #region Members
        /// ------------------------------------------------------------------------
        /// <summary>
        ///  Logger for this class
        /// </summary>
        /// ------------------------------------------------------------------------
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BmuDataTransform));
        #endregion

        #region Implementation
        /// <summary>
        ///  Gets table diffs from BMU data
        /// </summary>
        /// <param name="rawBmuData">Raw BMU data in hex</param>
        /// <param name="lastTableData">Last BMU data in decimal</param>
        /// <param name="tableData">New table data in decimal</param>
        /// <param name="tableDiffs">Diff tables in decimal</param>
        /// <returns>operation outcome</returns>
        public static bool GetTableDiffs(string rawBmuData,
                                            List<string> lastTableData,
                                            out List<string> tableData,
                                            out List<string> tableDiffs)
        {
            tableData = null;
            tableDiffs = null;

            // Only an empty string is rejected here; a header too short for the fixed offsets in
            // BmuRawDataProcessing makes Substring throw, and this method does not catch that
            // exception.
            if (rawBmuData == string.Empty)
            {
                return false;
            }

            // An empty lastTableData list ends the method with false and both outputs null, even
            // when the raw data is valid.
            if (lastTableData.Count > 0)
            {
                // Convert raw BMU data into decimal tables
                int bmuVersion = BmuRawDataProcessing.GetBMUVersion(rawBmuData);

                rawBmuData = BmuRawDataProcessing.GetBatteryAnalyticsRawData(rawBmuData);
                // The length overrides the header version: version 1 data with more than 992 hex
                // digits after checksum removal is parsed with the V2 layout. Any version other
                // than 1, including -1 for an unknown header, also takes the V2 methods below.
                if (bmuVersion == 1 && rawBmuData.Length > 992) bmuVersion = 2;
                // The stored version is captured before it is overwritten, so the check further
                // down compares this read's version with the previous one.
                ConfigValue<string> lastBmuVersionConfigValue = PersistentSettings.Batman3Version;
                PersistentSettings.Batman3Version = bmuVersion.ToString();
                _Logger.Info("BmuDataTransform: Using Batman3 version: " + PersistentSettings.Batman3Version);
                List<string> tablesAsByteMaps = bmuVersion == 1
                                                    ? BmuRawDataProcessing.BreakRawDataIntoDecTables(rawBmuData)
                                                    : BmuRawDataProcessing.BreakRawDataIntoDecTablesV2(rawBmuData);
                if (tablesAsByteMaps.Count < 1)
                {
                    return false;
                }

                List<string> decimalTables = bmuVersion == 1
                                                    ? BmuRawDataProcessing.ConvertTablesToDecimal(tablesAsByteMaps)
                                                    : BmuRawDataProcessing.ConvertTablesToDecimalV2(tablesAsByteMaps);
                if (decimalTables.Count < 1)
                {
                    return false;
                }

                // ProcessTable5 rewrites the list in place and returns the same list, so tableData
                // and decimalTables are one object.
                tableData = BmuDataTransform.ProcessTable5(decimalTables);

                if (tableData.Count < 1)
                {
                    return false;
                }

                // Last table data has already been read over the HWMonitor, compare against the previous read
                if (lastTableData.Count > 0 && lastTableData[0] != "")
                {
                    // Tables are compared by position, so a differing count ends the method
                    // without diffs.
                    if (tableData.Count != lastTableData.Count)
                    {
                        return false;
                    }

                    // Even with equal counts, a change of Batman3Version since the previous call
                    // gives false; the new version has already been stored, so the next call
                    // compares against it.
                    if (!string.Equals(lastBmuVersionConfigValue, PersistentSettings.Batman3Version))
                    {
                        _Logger.Warn($@"{nameof(BmuDataTransform)}: The previous BMU version {lastBmuVersionConfigValue} is not consistent with the current BMU version {PersistentSettings.Batman3Version}");
                        return false;
                    }

                    try
                    {
                        tableDiffs = BmuDataTransform.compareTables(tableData, lastTableData);

                        if (tableData.Count < 1)
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("BmuDataTransform: Failed to compare Tables", e);
                        // A cell that is not a number, or an old table with fewer cells than the
                        // new one, throws inside compareTables and ends here as false, with
                        // tableDiffs still null.
                        return false;
                    }

                    return true;
                }

                // Reached when lastTableData[0] is empty: the new tables are returned as a
                // baseline and tableDiffs stays null.
                return true;
            }

            return false;
        }



        /// ------------------------------------------------------------------------
        /// <summary>
        /// Processes table 5 data. Gets highest Charge complete Voltage, and 
        /// Highest and lowest Regular charge start Voltage.
        /// </summary>
        /// <param name="decimalTables">8 tables converted to int</param>
        /// <returns>Processed list from table 5</returns>
        private static List<string> ProcessTable5(List<string> decimalTables)
        {
            List<uint> chargeCompleteVoltages = new List<uint>();
            List<uint> firstRegularStartVoltages = new List<uint>();
            List<uint> secondRegularStartVoltages = new List<uint>();

            // Index 6 of the decimal list holds 30 values in both layouts, read here as ten
            // triples of charge complete voltage, first regular start voltage and second regular
            // start voltage.
            string[] table5Bytes = decimalTables[6].Split(',');
            for (int i = 0; i < table5Bytes.Length;)
            {
                chargeCompleteVoltages.Add(Convert.ToUInt32(table5Bytes[i++]));
                firstRegularStartVoltages.Add(Convert.ToUInt32(table5Bytes[i++]));
                secondRegularStartVoltages.Add(Convert.ToUInt32(table5Bytes[i++]));
            }

            uint highestChargeCompleteVoltage = chargeCompleteVoltages.Max();
            uint highestFirstRegularStartVoltage = firstRegularStartVoltages.Max();
            uint highestSecondRegularStartVoltage = secondRegularStartVoltages.Max();
            uint lowestSecondRegularStartVoltage = secondRegularStartVoltages.Min();

            // The 30 values collapse to four: for the triples 10,20,30 and 15,25,5 the result is
            // 15,25,30,5, which is the highest value of each of the first two columns, then the
            // highest and lowest of the third.
            decimalTables[6] = highestChargeCompleteVoltage.ToString() + ',' + highestFirstRegularStartVoltage.ToString() + ',' + highestSecondRegularStartVoltage.ToString() + ',' + lowestSecondRegularStartVoltage.ToString();

            return decimalTables;
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Compares table arrays
        /// </summary>
        /// <param name="newTables">new tables</param>
        /// <param name="oldTables">saved old tables</param>
        /// <returns>List of table diffs.</returns>
        private static List<string> compareTables(List<string> newTables, List<string> oldTables)
        {
            List<string> tableDiffs = new List<string>();

            int i = 0;
            foreach (string tabel in newTables)
            {
                var currentTableBytes = tabel.Split(',');
                // The old tables are walked with the same index as the new ones, so both lists
                // must be in the same order; the caller has already checked that their counts
                // match.
                var oldTableBytes = oldTables[i++].Split(',');
                int j = 0;

                string rowDiff = String.Empty;
                foreach (var currentTableByte in currentTableBytes)
                {
                    // The diffs are read back as unsigned numbers, so a cell that went down
                    // (a new 5 against an old 7) gives 0, not a wrapped 4294967294.
                    // Extra old cells are ignored.
                    rowDiff += Math.Max(0L, (long)Convert.ToUInt32(currentTableByte) - (long)Convert.ToUInt32(oldTableBytes[j++])) + ",";
                }
                // Each diff string has one value per cell of the new table; for new 5,9 against
                // old 7,4 it is 0,5.
                tableDiffs.Add(rowDiff.TrimEnd(','));
            }

            return tableDiffs;
        }
        #endregion
    }
}
