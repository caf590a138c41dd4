using Torritix.Enterprise.Client.Framework.BiosIntf;
using System;

namespace ModularDeploymentValidator.SMBios
{
    /// <summary>
    /// Defines a thermal table.
    /// </summary>
    /// <seealso cref="IDACommandData" />
    internal class ThermalTable : IDACommandData
    {
        #region Public Members

        /// <summary>
        /// Gets the DA class.
        /// </summary>
        /// <value>The <see cref="DAClass"/> is always <see cref="USTT_DA_CLASS_17"/>.</value>
        public ushort DAClass => 0x11;

        /// <summary>
        /// Gets the DA selector.
        /// </summary>
        /// <value>The <see cref="DASelector"/> is always <see cref="USTT_SELECTOR_VALUE"/>.</value>
        public ushort DASelector => 0x13;

        /// <summary>
        /// Gets the supported modes (based on BIOS calls).
        /// </summary>
        /// <value>The <see cref="SupportedThermalModes"/>.</value>
        public ThermalMode SupportedThermalModes { get; private set; }

        /// <summary>
        /// Gets or sets the thermal mode.
        /// </summary>
        /// <value>The <see cref="ThermalMode"/>.</value>
        public ThermalMode ThermalMode { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="FanFailureMode"/>.
        /// </summary>
        /// <value>The <see cref="FanFailureMode"/>.</value>
        public FanFailureMode FanFailureMode { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ThermalTable"/> <see cref="ThermalTableCommandType"/>.
        /// </summary>
        /// <value>The <see cref="ThermalTable"/> <see cref="ThermalTableCommandType"/>.</value>
        public ThermalTableCommandType Type { get; set; }

        /// <summary>
        /// cbRes1 starts at -3 and is replaced by the firmware with the return code read in
        /// ParseBiosData.
        /// </summary>
        public MarshalBiosData AsBiosData()
        {
            var tokenData = new TokenData
            {
                cbRes1 = -3,
                cbArg1 = (uint)Type,
                cbArg2 = (uint)ThermalMode
            };

            return new MarshalBiosData
            {
                tokenData = tokenData,
                biosDataType = BiosDataType.TOKEN_DATA,
            };
        }

        /// <summary>
        /// Reads the low byte of cbRes2 as the supported-mode flags, and bytes 0 and 3 of cbRes3 as
        /// the current mode and fan-failure mode. Out-of-range bytes set Status to
        /// InvalidInterfaceBuffer but leave the earlier value unchanged.
        /// </summary>
        public void ParseBiosData(MarshalBiosData biosData)
        {
            Status = (CommandReturnCode)biosData.tokenData.cbRes1;
            if (Status == CommandReturnCode.Success)
            {
                var bytes = BitConverter.GetBytes(biosData.tokenData.cbRes2);
                if (bytes.Length > 0)
                {
                    // Only the low six bits may be set, matching the six flags in
                    // ALL_THERMAL_TABLES_SUPPORTED.
                    if (bytes[0] <= 0x3F)
                    {
                        SupportedThermalModes = (ThermalMode)bytes[0];
                    }
                    else
                    {
                        Status = CommandReturnCode.InvalidInterfaceBuffer;
                    }
                }

                bytes = BitConverter.GetBytes(biosData.tokenData.cbRes3);
                if (bytes.Length > 0)
                {
                    // Values with bits outside ALL_THERMAL_TABLES_SUPPORTED are rejected.
                    if (((ThermalMode)bytes[0] & ~ALL_THERMAL_TABLES_SUPPORTED) == 0)
                    {
                        ThermalMode = (ThermalMode)bytes[0];
                    }
                    else
                    {
                        Status = CommandReturnCode.InvalidInterfaceBuffer;
                    }

                    // Read even when byte 0 was rejected, so FanFailureMode can be set while
                    // Status reports failure.
                    FanFailureMode = (FanFailureMode)bytes[3];
                }
            }
        }

        public CommandReturnCode Status { get; set; } = CommandReturnCode.Unknown;

        #endregion
        #region Private Members

        /// <summary>
        /// The DA class ID for the USTT feature.
        /// </summary>
        public const ushort USTT_DA_CLASS_17 = 0x11;

        /// <summary>
        /// The DA class identifier for a call to the ThermalTable class.
        /// </summary>
        public const ushort USTT_SELECTOR_VALUE = 0x13;

        /// <summary>
        /// The minimum required buffer size for reading thermal table information.
        /// </summary>
        public const int MINIMUM_THERMAL_TABLES_BUFFER_SIZE = 0x0024;

        /// <summary>
        /// Represents all the thermal tables supported.
        /// </summary>
        public const ThermalMode ALL_THERMAL_TABLES_SUPPORTED =
              ThermalMode.Balanced
            | ThermalMode.Cool
            | ThermalMode.Quiet
            | ThermalMode.Ultra
            | ThermalMode.Battery
            | ThermalMode.GraphicsOptimized;


        #endregion
    }
}
