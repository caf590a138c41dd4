using Torritix.Enterprise.Client.Framework.BiosIntf;
using System;
using System.Linq;
using System.Text;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    using Contract = Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

    /// <summary>
    /// Parses the values from the BIOS buffers into the API objects.
    /// </summary>
    internal static class ThermalTablesParser
    {
        /// <summary>
        /// This is the union of the four selectable mode flags. It is the upper bound for
        /// supported-mode bytes and the mask for AAC modes.
        /// </summary>
        private const Contract.ThermalModeEnum ALL_THERMAL_TABLES_SUPPORTED = Contract.ThermalModeEnum.Cool 
            | Contract.ThermalModeEnum.Quiet 
            | Contract.ThermalModeEnum.Optimized 
            | Contract.ThermalModeEnum.Performance;

        /// <summary>
        /// Parse the buffer retrieve from BIOS into the API object.
        /// </summary>
        /// <param name="dst">Structure to parse the values into.</param>
        /// <param name="biosData">Data retrieved from the BIOS.</param>
        public static void Parse(this Contract.ThermalTables dst, MarshalBiosData biosData)
        {
            // Unlike the other parsers, only tokenData is kept here, not the whole biosData.
            dst.RawBufferData = Bios.ByteMapper.StructToBytes(biosData.tokenData);

            dst.Error = (Contract.ErrorEnum)biosData.tokenData.cbRes1;

            if (dst.Error == Contract.ErrorEnum.Success)
            {
                // First CBRes value
                byte[] cbRes2 = BitConverter.GetBytes(biosData.tokenData.cbRes2);
                if (cbRes2.Length > 0)
                {
                    // CBRes2:  supported thermal modes when RENLABEX is in effect        
                    if (cbRes2[0] <= (byte)ALL_THERMAL_TABLES_SUPPORTED)
                    {
                        dst.SupportedThermalModes = (Contract.ThermalModeEnum)cbRes2[0];
                        dst.IsFeatureSupported = (dst.SupportedThermalModes != 0);
                    }
                    else
                    {
                        dst.Error = Contract.ErrorEnum.BIOSError;
                    }

                    // bit 4-7 shows what modes are supported when AAC is enabled
                    dst.AACSupportedThermalModes = (Contract.ThermalModeEnum)(cbRes2[1] & Convert.ToByte(ALL_THERMAL_TABLES_SUPPORTED));
                    dst.AACSupported = (dst.AACSupportedThermalModes != 0);
                }

                // second CBRes value
                byte[] cbRes3 = BitConverter.GetBytes(biosData.tokenData.cbRes3);
                if (cbRes3.Length > 0)
                {
                    // CBRes3:  current thermal setting when RENLABEX is in effect
                    if (cbRes3[0] <= (byte)Contract.ThermalModeEnum.OSControl)
                    {
                        dst.CurrentThermalMode = (Contract.ThermalModeEnum)cbRes3[0];
                    }
                    else
                    {
                        dst.Error = Contract.ErrorEnum.BIOSError;
                    }

                    // An out-of-range byte leaves the previous value and sets no error.
                    if (cbRes3[2] >= 0 && cbRes3[2] <= (byte)ALL_THERMAL_TABLES_SUPPORTED)
                    {
                        dst.AACUSTTSpecificThermalModes = (Contract.ThermalModeEnum)cbRes3[2];
                    }

                    // CBRes3:  fan failure spec (PSONLY, PWRLIM)
                    dst.FanFailureMode = (Contract.FanFailureModesEnum)cbRes3[3];
                }
            }
        }
    }
}
