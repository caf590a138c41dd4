/*
 * Turns the shared list of ulong columns into comma-terminated totals on an ML StreamWriter, one
 * method per column: indexes 0 to 5 are summed whole, while ProcessTrueDCTime sums column 0 minus
 * a trailing block sized by BmuVersion. The methods keep no state, so callers set field order by
 * the order in which they call them, and the first three also return their total.
 */
namespace RalveZa.Plugin.DynamicCharge
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class ProcessTable : IProcessTable
    {
        /// <summary>
        /// Sums every entry of column 0; an empty column gives 0, and a list with no column 0
        /// throws ArgumentOutOfRangeException, which the catch rethrows unchanged.
        /// </summary>
        public ulong ProcessTable1(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong Table1Row = 0;

                // Total TIme in REST(ms):  # COL:0
                foreach (ulong val in intTables[0])
                {
                    // ulong addition wraps rather than throws on overflow unless the build enables
                    // checked arithmetic.
                    Table1Row += val;
                }

                // The trailing comma is the field separator, so each call appends exactly one
                // field to the current line.
                MlFileStream.Write(Table1Row.ToString() + ",");
                return Table1Row;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public ulong ProcessTrueDCTime(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                ulong Table1Row = 0;
                int End = 0;
                // Exact string match: only "1" drops 4 trailing entries, while any other value,
                // including null, drops 16.
                if (BmuVersion == "1")
                {
                    End = intTables[0].Count - 4;
                }
                else
                {
                    End = intTables[0].Count - 16;
                }

                // Total TIme in REST(ms):  # COL:0
                for (int count = 0; count < End; count++)
                {
                    // Sums indexes 0 to End-1; with 20 entries, version "1" sums 16 values and
                    // other versions sum 4, and a column shorter than the trim makes End negative,
                    // so nothing is added and 0 is written.
                    Table1Row += intTables[0][count];
                }

                MlFileStream.Write(Table1Row.ToString() + ",");
                return Table1Row;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public ulong ProcessTable2(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong Table2Row = 0;

                // Total TIme in FC(seconds):# COL:1
                foreach (ulong val in intTables[1])
                {
                    Table2Row += val;
                }

                MlFileStream.Write(Table2Row.ToString() + ",");
                return Table2Row;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike ProcessTable1 and ProcessTable2, the remaining column methods only write their
        /// total and return nothing.
        /// </summary>
        public void ProcessTable3A(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong Table3ARow = 0;

                // Total TIme in STD(seconds): # COL:2
                foreach (ulong val in intTables[2])
                {
                    Table3ARow += val;
                }

                MlFileStream.Write(Table3ARow.ToString() + ",");
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public void ProcessTable3B(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong Table3BRow = 0;

                // Toal time in TOC:# COL:3
                foreach (ulong val in intTables[3])
                {
                    Table3BRow += val;
                }

                MlFileStream.Write(Table3BRow.ToString() + ",");
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public void ProcessTable4A(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong Table4ARow = 0;

                // Total TIme in Running In NVDC Mode(ms):# COL:4
                foreach (ulong val in intTables[4])
                {
                    Table4ARow += val;
                }

                MlFileStream.Write(Table4ARow.ToString() + ",");
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public void ProcessTable4B(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong Table4BRow = 0;

                // Total TIme in Running On Battery(ms):# COL: 5
                foreach (ulong val in intTables[5])
                {
                    Table4BRow += val;
                }

                MlFileStream.Write(Table4BRow.ToString() + ",");
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
