/*
 * Declares per-table steps over a shared list of ulong tables, each writing to the same
 * StreamWriter; ProcessTable1, ProcessTrueDCTime and ProcessTable2 also return their value, and
 * only ProcessTrueDCTime takes BmuVersion.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    using System.Collections.Generic;
    using System.IO;

    public interface IProcessTable
    {
        ulong ProcessTable1(StreamWriter MlFileStream, List<List<ulong>> intTables);

        ulong ProcessTrueDCTime(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion);

        ulong ProcessTable2(StreamWriter MlFileStream, List<List<ulong>> intTables);

        void ProcessTable3A(StreamWriter MlFileStream, List<List<ulong>> intTables);

        void ProcessTable3B(StreamWriter MlFileStream, List<List<ulong>> intTables);

        void ProcessTable4A(StreamWriter MlFileStream, List<List<ulong>> intTables);

        void ProcessTable4B(StreamWriter MlFileStream, List<List<ulong>> intTables);
    }
}
