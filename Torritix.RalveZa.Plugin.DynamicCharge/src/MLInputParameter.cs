/*
 * Turns BMU counter tables into single fields of the machine-learning CSV row. Each method sums
 * fixed indexes of one intTables table as ulong and writes the total to the shared StreamWriter,
 * and the caller's call order decides which column each value fills. Where BmuVersion is used,
 * only the string "1" selects the first layout, and any other value, null included, selects the
 * second. Every method rethrows errors, such as an index past a table's end, unchanged to the
 * caller.
 */
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RalveZa.Plugin.DynamicCharge
{
    public class MLInputParameter : IMLInputParameter
    {
        /// <summary>
        /// Sums the first five discharge-end counters of table 2 for version "1" and the first
        /// eight otherwise. Example for version "1": counters 3, 1, 0, 2, 4 give 10, written as
        /// "10,".
        /// </summary>
        public void ProcessDischargeEventsEndBelow5Pct(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                ulong DischargeEventsEndBelow5Pct = 0;

                // For BMUv1: Counter_Discharge_On_DC_Ends_At_DOD_1to5 -(0.. 4)
                // For BMUv2: Counter_Discharge_On_DC_Ends_At_DOD_1to5, Counter_Discharge_On_DC_Ends_At_DOD_6to10  - (0..7)
                if (BmuVersion == "1")
                {
                    for (int index = 0; index < 5; index++)
                    {
                        DischargeEventsEndBelow5Pct = DischargeEventsEndBelow5Pct + intTables[2][index];
                    }
                }
                else
                {
                    for (int index = 0; index < 8; index++)
                    {
                        DischargeEventsEndBelow5Pct = DischargeEventsEndBelow5Pct + intTables[2][index];
                    }
                }

                MlFileStream.Write(DischargeEventsEndBelow5Pct.ToString() + ",");
            }
            catch (Exception)
            {
                // A bare throw keeps the original exception and stack, so the caller sees exactly
                // which index or table failed.
                throw;
            }
        }
        /// <summary>
        /// Table 2 must hold at least 22 entries for version "1" and 21 otherwise, or an index
        /// error is thrown.
        /// </summary>
        public void ProcessDischargeEventsEndBelow30Pct(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                ulong DischargeEventsEndBelow30Pct = 0;

                // Count DischargeEvents ending below 30% SOC
                // For BMUv1: OMNIPLr_Counter_Discharge_On_DC_Ends_At_DOD_1to5 + OMNIPLr_Counter_Discharge_On_DC_Ends_At_DOD_6to10 + OMNIPLr_Counter_Discharge_On_DC_Ends_At_DOD_11to15 +
                //            OMNIPLr_Counter_Discharge_On_DC_Ends_At_DOD_16to20 + OMNIPLr_Counter_Discharge_On_DC_Ends_At_DOD_21to25 + OMNIPLr_Counter_Discharge_On_DC_Ends_At_DOD_26to30
                // For BMUv2: intTables[2][i] is being checked for i in 0 to 7, 8 to 14 and 15 -20
                if (BmuVersion == "1")
                {
                    // Version "1" reads indexes 0, 5, 10 and 15 here and 6, 11, 16 and 21 in the
                    // next loop, eight counters in all.
                    for (int index = 0; index < 20; index += 5)
                    {
                        DischargeEventsEndBelow30Pct = DischargeEventsEndBelow30Pct + intTables[2][index];
                    }
                    for (int index = 6; index < 26; index += 5)
                    {
                        DischargeEventsEndBelow30Pct = DischargeEventsEndBelow30Pct + intTables[2][index];
                    }
                }
                else
                {
                    // These three loops together cover indexes 0 through 20 of table 2 without
                    // gaps or overlap.
                    for (int index = 0; index < 8; index++)
                    {
                        DischargeEventsEndBelow30Pct = DischargeEventsEndBelow30Pct + intTables[2][index];
                    }
                    for (int index = 8; index < 15; index++)
                    {
                        DischargeEventsEndBelow30Pct = DischargeEventsEndBelow30Pct + intTables[2][index];
                    }
                    for (int index = 15; index < 21; index++)
                    {
                        DischargeEventsEndBelow30Pct = DischargeEventsEndBelow30Pct + intTables[2][index];
                    }
                }

                MlFileStream.Write(DischargeEventsEndBelow30Pct.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike most methods here, this writes its value with no trailing comma.
        /// </summary>
        public void ProcessDischargeEventsEndBelow60Pct(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                ulong DischargeEventsEndBelow60pct = 0;

                // For BMUv1: DOD_10to14 + DOD_15to19 + DOD_20to24 + DOD_25to29
                // For BMUv2: intTables[2][i] is being checked for i in 0 to 4, 8 to 11, 15 -17 and 21 to 23
                if (BmuVersion == "1")
                {
                    // Version "1" adds exactly indexes 0, 1, 2, 6, 7 and 12 of table 2.
                    DischargeEventsEndBelow60pct = intTables[2][0] + intTables[2][1] + intTables[2][6] + intTables[2][2] + intTables[2][7] + intTables[2][12];
                }
                else
                {
                    // The other layout adds fifteen counters: indexes 0 to 4, 8 to 11, 15 to 17
                    // and 21 to 23, visited in a different order, which does not change the sum.
                    for (int index = 0; index < 5; index++)
                    {
                        DischargeEventsEndBelow60pct = DischargeEventsEndBelow60pct + intTables[2][index];
                    }
                    for (int index = 15; index < 18; index++)
                    {
                        DischargeEventsEndBelow60pct = DischargeEventsEndBelow60pct + intTables[2][index];
                    }
                    for (int index = 8; index < 12; index++)
                    {
                        DischargeEventsEndBelow60pct = DischargeEventsEndBelow60pct + intTables[2][index];
                    }
                    for (int index = 21; index < 24; index++)
                    {
                        DischargeEventsEndBelow60pct = DischargeEventsEndBelow60pct + intTables[2][index];
                    }
                }

                MlFileStream.Write(DischargeEventsEndBelow60pct.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Ignores the BMU version and always sums table 3 at indexes 0, 5 to 6, 10 to 12, 15 to 18
        /// and 20 to 24, fifteen counters, so table 3 needs at least 25 entries.
        /// </summary>
        public void ProcessChargeEvents(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong ChargeEvents = 0;

                // For BMUv1: Counter_Charge_AC_On_OFF_Start_At_SOC_less_5
                // For BMUv2: Counter_Charge_AC_On_OFF_Start_At_SOC_0_to_5
                ChargeEvents += intTables[3][0];

                // For BMUv1: Counter_Charge_AC_On_OFF_Start_At_SOC_10_to_14, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_15_to_19
                // For BMUv2: Counter_Charge_AC_On_OFF_Start_At_SOC_10_to_15, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_15_to_20
                for (int index = 5; index < 7; index++)
                {
                    ChargeEvents += intTables[3][index];
                }

                // For BMUv1: Counter_Charge_AC_On_OFF_Start_At_SOC_30_to_34, Counter_Charge_AC_On_OFF_Start_At_SOC_35_to_39, Counter_Charge_AC_On_OFF_Start_At_SOC_40_to_44
                // For BMUv2: Counter_Charge_AC_On_OFF_Start_At_SOC_30_to_35, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_35_to_40, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_40_to_45
                for (int index = 10; index < 13; index++)
                {
                    ChargeEvents += intTables[3][index];
                }

                // For BMUv1: Counter_Charge_AC_On_OFF_Start_At_SOC_45_to_49 , Counter_Charge_AC_On_OFF_Start_At_SOC_50_to_54, Counter_Charge_AC_On_OFF_Start_At_SOC_55_to_59, Counter_Charge_AC_On_OFF_Start_At_SOC_60_to_64
                // For BMUv2: Counter_Charge_AC_On_OFF_Start_At_SOC_45_to_50, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_50_to_55, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_55_to_60, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_60_to_65
                for (int index = 15; index < 19; index++)
                {
                    ChargeEvents += intTables[3][index];
                }

                // For BMUv1: Counter_Charge_AC_On_OFF_Start_At_SOC_65_to_69, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_70_to_74, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_75_to_79, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_80_to_89
                // For BMUv2: Counter_Charge_AC_On_OFF_Start_At_SOC_65_to_70, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_70_to_75, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_75_to_80, OMNIPLr_Counter_Charge_AC_On_OFF_Start_At_SOC_80_to_85
                for (int index = 20; index < 25; index++)
                {
                    ChargeEvents += intTables[3][index];
                }

                MlFileStream.Write(ChargeEvents.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sums every entry of table 4, writes the total and also returns it; an empty table gives
        /// 0.
        /// </summary>
        public ulong ProcessAcSessions(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                // AC Sessions
                ulong acSessions = 0;
                foreach (var sessions in intTables[4])
                {
                    acSessions = acSessions + sessions;
                }
                MlFileStream.Write(acSessions.ToString() + ",");

                return acSessions;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same as ProcessAcSessions but over table 5, whose indexes 4 to 6 are also read by
        /// ProcessDcEventsGt3Hrs.
        /// </summary>
        public ulong ProcessDcSessions(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                // DC Sessions
                ulong dcSessions = 0;
                foreach (var sessions in intTables[5])
                {
                    dcSessions = dcSessions + sessions;
                }
                MlFileStream.Write(dcSessions.ToString() + ",");
                return dcSessions;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// In table 1, version "1" uses four-entry blocks: fast at indexes 0 to 3, standard at 4 to
        /// 7, top-off at 8 to 11, rest at 12 to 15 and NVDC at 16 to 19.
        /// </summary>
        public void ProcessTimeInRest(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                // For BMUv1: Counter_Battery_Charging_in_Rest_DOD_1to5 + ... + Counter_Battery_Charging_in_Rest_DOD_91to95 + Counter_Battery_Charging_in_Rest_DOD_96to100
                // For BMUv2: intTables[1][i] is being checked for i in 32 to 39
                ulong timeInRest = 0;
                if (BmuVersion == "1")
                {
                    timeInRest = intTables[1][12] + intTables[1][13] + intTables[1][14] + intTables[1][15];
                }
                else
                {
                    // The other layout gives fast 16 entries (0 to 15), then eight each to
                    // standard (16 to 23), top-off (24 to 31), rest (32 to 39) and NVDC (40 to
                    // 47), so table 1 needs 48 entries.
                    for (int index = 32; index < 40; index++)
                    {
                        timeInRest = timeInRest + intTables[1][index];
                    }
                }
                MlFileStream.Write(timeInRest.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ProcessTimeInFastCharge(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                // For BMUv1: Counter_Battery_Charging_in_Fast_DOD_1to5 + ... + Counter_Battery_Charging_in_Fast_DOD_76to99 + Counter_Battery_Charging_in_Fast_DOD_100Plus
                // For BMUv2: intTables[1][i] is being checked for i in 0 to 15
                ulong timeInFastCharge = 0;
                if (BmuVersion == "1")
                {
                    timeInFastCharge = intTables[1][0] + intTables[1][1] + intTables[1][2] + intTables[1][3];
                }
                else
                {
                    for (int index = 0; index < 16; index++)
                    {
                        timeInFastCharge = timeInFastCharge + intTables[1][index];
                    }
                }
                MlFileStream.Write(timeInFastCharge.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ProcessTimeInStdCharge(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                ulong timeInStdCharge = 0;
                // For BMUv1: Counter_Battery_Charging_in_Standard_DOD_1to5, Counter_Battery_Charging_in_Standard_DOD_11to15, .......Counter_Battery_Charging_in_Standard_DOD_81to85, Counter_Battery_Charging_in_Standard_DOD_86to99
                // For BMUv2: intTables[1][i] is being checked for i in 16 to 23
                if (BmuVersion == "1")
                {
                    timeInStdCharge = intTables[1][4] + intTables[1][5] + intTables[1][6] + intTables[1][7];
                }
                else
                {
                    for (int index = 16; index < 24; index++)
                    {
                        timeInStdCharge = timeInStdCharge + intTables[1][index];
                    }
                }
                MlFileStream.Write(timeInStdCharge.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ProcessTimeInTopOff(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                // For BMUv1: Counter_Battery_Charging_in_TopOff_DOD_1to5, Counter_Battery_Charging_in_TopOff_DOD_11to15, .... , Counter_Battery_Charging_in_TopOff_DOD_71to75, Counter_Battery_Charging_in_TopOff_DOD_76to100
                // For BMUv2: intTables[1][i] is being checked for i in 24 to 31
                ulong timeInTopOff = 0;
                if (BmuVersion == "1")
                {
                    timeInTopOff = intTables[1][8] + intTables[1][9] + intTables[1][10] + intTables[1][11];
                }
                else
                {
                    for (int index = 24; index < 32; index++)
                    {
                        timeInTopOff = timeInTopOff + intTables[1][index];
                    }
                }
                MlFileStream.Write(timeInTopOff.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs at least 20 entries in table 1 for version "1" and 48 otherwise.
        /// </summary>
        public void ProcessTimeInNVDC(StreamWriter MlFileStream, List<List<ulong>> intTables, string BmuVersion)
        {
            try
            {
                // For BMUv1: Counter_Battery_Charging_in_NVDC_DOD_1to5, Counter_Battery_Charging_in_NVDC_DOD_11to15, Counter_Battery_Charging_in_NVDC_DOD_16to20, .... ,Counter_Battery_Charging_in_NVDC_DOD_51to55, .... ,Counter_Battery_Charging_in_NVDC_DOD_56to100                
                // For BMUv2: intTables[1][i] is being checked for i in 40 to 47
                ulong timeInNVDC = 0;
                if (BmuVersion == "1")
                {
                    timeInNVDC = intTables[1][16] + intTables[1][17] + intTables[1][18] + intTables[1][19];
                }
                else
                {
                    for (int index = 40; index < 48; index++)
                    {
                        timeInNVDC = timeInNVDC + intTables[1][index];
                    }
                }
                MlFileStream.Write(timeInNVDC.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Always adds indexes 4, 5 and 6 of table 5, whatever the BMU version.
        /// </summary>
        public void ProcessDcEventsGt3Hrs(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                // Counter_Battery_Connect_DC ...  DC811to1440 + DC1441toInfinite + DO_ULTZ + DO_FULTZ + DO_ULTZ2
                ulong dcEventsGt3Hrs = intTables[5][4] + intTables[5][5] + intTables[5][6];
                MlFileStream.Write(dcEventsGt3Hrs.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sums the first twenty entries of table 0, so that table needs at least twenty values.
        /// </summary>
        public void ProcessTrueDcTime(StreamWriter MlFileStream, List<List<ulong>> intTables)
        {
            try
            {
                ulong timeBatt = 0;
                for (int index = 0; index < 20; index++)
                {
                    timeBatt = timeBatt + intTables[0][index];
                }

                MlFileStream.Write(timeBatt.ToString() + ",");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes two raw values from table 6 as fields, then one value computed from the two
        /// comma-separated strings, with no trailing comma after it.
        /// </summary>
        public void ProcessTable5Diff(StreamWriter MlFileStream, List<List<ulong>> intTables, string oldTable5Data, string table5Data)
        {
            try
            {
                MlFileStream.Write(intTables[6][1].ToString() + ",");
                MlFileStream.Write(intTables[6][2].ToString() + ",");

                List<float> oldTable5Array = new List<float>();
                // Each piece must parse as a number, or Convert.ToSingle throws and the error is
                // rethrown to the caller.
                foreach (var value in oldTable5Data.Split(','))
                {
                    oldTable5Array.Add(Convert.ToSingle(value));
                }

                List<float> table5Array = new List<float>();
                foreach (var value in table5Data.Split(','))
                {
                    table5Array.Add(Convert.ToSingle(value));
                }

                float sumOfAvgDod_start = 0;
                // Each string needs at least four numbers; the ratio of the fourth to the third is
                // taken, and a zero third number gives 0 instead of a division.
                if (oldTable5Array[2] != 0)
                {
                    sumOfAvgDod_start = (float)oldTable5Array[3] / (float)oldTable5Array[2];
                }

                float SumOfAvgDod_end = 0;
                if (table5Array[2] != 0)
                {
                    SumOfAvgDod_end = (float)table5Array[3] / (float)table5Array[2];
                }

                // Example: old "…,4,2" gives 0.5 and new "…,10,6" gives 0.6, so the written value
                // is (0.6 - 0.5) * 100, about 10, subject to float rounding.
                float SumOfAvgDod = (SumOfAvgDod_end - sumOfAvgDod_start) * 100;
                // Formatted with the invariant culture, so the decimal separator is the same on
                // every machine.
                MlFileStream.Write(SumOfAvgDod.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
