namespace RalveZa.Plugin.DynamicCharge
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Turns the BMU table diffs (one comma list per table) into one row of MLFile.csv, in the
    /// column order of the file's header.
    /// </summary>
    public class ChargingModeProcessing
    {
        private readonly IProcessTable _ProcessTable = new ProcessTable();
        private readonly IMLInputParameter _MLInputParameter = new MLInputParameter();

        public bool WriteChargingInformation(List<string> bmuTableDiffs, StreamWriter MlFileStream, string BmuVersion)
        {
            try
            {
                List<List<ulong>> intTables = bmuTableDiffs.Select(table => table.Split(',').Select(value => Convert.ToUInt64(value)).ToList()).ToList();

                _ProcessTable.ProcessTable1(MlFileStream, intTables);                            // dc_time
                _ProcessTable.ProcessTrueDCTime(MlFileStream, intTables, BmuVersion);            // true_dc_time
                _ProcessTable.ProcessTable2(MlFileStream, intTables);                            // ac_time
                _MLInputParameter.ProcessTrueDcTime(MlFileStream, intTables);                    // batt_time
                _ProcessTable.ProcessTable3A(MlFileStream, intTables);                           // discharge_events
                _ProcessTable.ProcessTable3B(MlFileStream, intTables);                           // charge_events
                _ProcessTable.ProcessTable4A(MlFileStream, intTables);                           // ac_sessions
                _ProcessTable.ProcessTable4B(MlFileStream, intTables);                           // dc_sessions
                _MLInputParameter.ProcessTimeInRest(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessTimeInFastCharge(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessTimeInStdCharge(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessTimeInTopOff(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessTimeInNVDC(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessDcEventsGt3Hrs(MlFileStream, intTables);
                _MLInputParameter.ProcessDischargeEventsEndBelow5Pct(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessDischargeEventsEndBelow30Pct(MlFileStream, intTables, BmuVersion);
                _MLInputParameter.ProcessDischargeEventsEndBelow60Pct(MlFileStream, intTables, BmuVersion);
                MlFileStream.WriteLine();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
