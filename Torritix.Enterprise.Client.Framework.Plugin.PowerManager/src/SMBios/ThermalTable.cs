using System;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.BiosIntf;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios
{
    internal class ThermalTable : IDACommandData
    {
        public const ushort USTT_DA_CLASS_17 = 0x0011; // 17
        public const ushort USTT_SELECTOR_VALUE = 0x0013; // 19

        /// <summary>
        /// Nine tables of four bytes each gives 36.
        /// </summary>
        public const int MINIMUM_THERMAL_TABLES_BUFFER_SIZE = 36;   // This is in bytes maximum number of thermal tables*4

        // This can be used to check if a ThermalMode is valid; would be used like: (SupportedThermalModes & (ThermalModes.Quiet | ThermalModes.Ultra)) != 0
        // ALL_THERMAL_TABLES_SUPPORTED is the union of all supported Thermal Modes from this ThermalMode enum, and it should be updated when
        // this enum is updated.
        public const ThermalMode ALL_THERMAL_TABLES_SUPPORTED = ThermalMode.Balanced | ThermalMode.Cool | ThermalMode.Quiet | ThermalMode.Ultra | ThermalMode.Battery | ThermalMode.GraphicsOptimized;

        public ushort DAClass => USTT_DA_CLASS_17;
        public ushort DASelector => USTT_SELECTOR_VALUE;
        public CommandReturnCode Status { get; set; } = CommandReturnCode.Unknown;
        public ThermalMode SupportedThermalModes { get; private set; }

        public ThermalMode ThermalMode { get; set; }
        public FanFailureMode FanFailureMode { get; set; }
        public ThermalTableCommandType Type { get; set; }

        public MarshalBiosData AsBiosData()
        {
            // cbRes1 is preset to -3 so that a result slot firmware leaves unchanged does not read
            // as success.
            TokenData tokenData = new TokenData
            {
                cbRes1 = -3,
                cbArg1 = (uint)Type,
                cbArg2 = (uint)ThermalMode,
            };

            return new MarshalBiosData
            {
                tokenData = tokenData,
                biosDataType = BiosDataType.Token
            };
        }

        /// <summary>
        /// Stores the relevant returns of the DA call into this object from the supplied data
        /// NOTE: This always returns the SupportedThermalModes regardless of the command type
        /// </summary>
        /// <param name="biosData">the SMBIOS call data</param>
        public void ParseBiosData(MarshalBiosData biosData)
        {
            Status = (CommandReturnCode)biosData.tokenData.cbRes1;

            if (Status == CommandReturnCode.NoError)
            {
                byte[] supported = BitConverter.GetBytes(biosData.tokenData.cbRes2);
                if (supported.Length > 0)
                {
                    // Any bit outside the known mode union rejects the whole reply, e.g. a mask of
                    // 0x80 turns Status into InvalidInterfaceBuffer.
                    if ((supported[0] & ~(byte)ALL_THERMAL_TABLES_SUPPORTED) == 0)
                    {
                        SupportedThermalModes = (ThermalMode)supported[0];
                    }
                    else
                    {
                        Status = CommandReturnCode.InvalidInterfaceBuffer;
                    }
                }

                byte[] currentSettings = BitConverter.GetBytes(biosData.tokenData.cbRes3);
                if (currentSettings.Length > 0)
                {
                    // currentSettings[0] must also be a valid ThermalMode
                    if ((currentSettings[0] & ~(byte)ALL_THERMAL_TABLES_SUPPORTED) == 0)
                    {
                        // Values with bits outside the known mode union are rejected, but valid
                        // values are not checked against the supported mask.
                        ThermalMode = (ThermalMode)(currentSettings[0]);
                    }
                    else
                    {
                        Status = CommandReturnCode.InvalidInterfaceBuffer;
                    }
                    // currentSettings[3] should be masked against our valid (new) fan failure modes, but
                    // there's no real logic that can be done with any invalid values other than no-op,
                    // so any such verification belongs in the caller.
                    FanFailureMode = (FanFailureMode)currentSettings[3];
                }
            }
        }
    }
}
