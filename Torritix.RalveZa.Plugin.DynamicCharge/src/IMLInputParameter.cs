/*
 * Declares ten processing steps that share one parameter pattern: a StreamWriter for ML output and
 * a list of ulong tables, plus BmuVersion on all but ProcessTrueDcTime and ProcessDcEventsGt3Hrs.
 * Every method returns void, so any result must leave through the writer or other side effects.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    using System.Collections.Generic;
    using System.IO;

    public interface IMLInputParameter
    {
        void ProcessTimeInRest(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        void ProcessTimeInFastCharge(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        void ProcessTimeInStdCharge(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        void ProcessTimeInTopOff(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        void ProcessTimeInNVDC(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        /// <summary>
        /// Unlike IProcessTable.ProcessTrueDCTime, this variant takes no BmuVersion and returns
        /// nothing.
        /// </summary>
        void ProcessTrueDcTime(StreamWriter MlFileStream, List<List<ulong>> intTables);

        void ProcessDcEventsGt3Hrs(StreamWriter MlFileStream, List<List<ulong>> intTables);

        void ProcessDischargeEventsEndBelow5Pct(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        void ProcessDischargeEventsEndBelow30Pct(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        void ProcessDischargeEventsEndBelow60Pct(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);
    }
}
