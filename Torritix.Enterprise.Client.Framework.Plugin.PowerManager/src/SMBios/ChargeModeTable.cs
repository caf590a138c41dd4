/*
 * Describes one BIOS call in DA class 8 that reads or writes the battery charging mode. AsBiosData
 * packs an advanced battery config request and fills the mode and limits only for Set.
 * ParseBiosData copies the returned mode and limits into both ChargeMode and the BatteryProperties
 * instance. A caller builds the object with a command type, sends the marshalled data, and parses
 * the reply into the same object.
 */
using System;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios
{
    internal class ChargeModeTable : IDACommandData
    {
        public const ushort SetBatteryInfo_DA_CLASS_8 = 8;
        public ushort DAClass => SetBatteryInfo_DA_CLASS_8;
        /// <summary>
        /// The selector is the command type's numeric value, 0x12 for Get and 0x13 for Set, so Type
        /// must be set before the call.
        /// </summary>
        public ushort DASelector => (ushort)Type;

        #region Public APIs

        public byte NewStartChargeLimit { get; set; }
        public byte NewStopChargeLimit { get; set; }
        public ChargeModeTableCommandType Type { get; set; }

        #endregion Public APIs

        public enum ChargeModeTableCommandType : ushort
        {
            Get = 0x12,
            Set = 0x13
        }

        #region Public APIs

        public CommandReturnCode Status { get; set; } = CommandReturnCode.Unknown;

        /// <summary>
        /// Holds the unknown sentinel until ParseBiosData overwrites it with the value the BIOS
        /// returned.
        /// </summary>
        public ChargingModes ChargeMode { get; set; } = (ChargingModes)Behaviour.ChargingModeUnKnown;

        public BatteryProperties _BattProps { get; set; } = new BatteryProperties();
        #endregion Public APIs

        public MarshalBiosData AsBiosData()
        {
            AdvanceBatteryConfig advanceBatteryConfig = new AdvanceBatteryConfig()
            {
                m_nBatteryCommand = 0, //BATTERY_COMMAND_INDEX
                m_nBatteryNumber = 1
            };

            // For Get, the mode and limit fields are left as the initializer leaves them; only Set
            // sends ChargeMode and the two new limits.
            if (Type == ChargeModeTableCommandType.Set)
            {
                advanceBatteryConfig.m_nChargingMode = (byte)ChargeMode;
                advanceBatteryConfig.m_nStartChrgLimit = NewStartChargeLimit;
                advanceBatteryConfig.m_nStopChrgLimit = NewStopChargeLimit;
            }
            return new MarshalBiosData
            {
                advanceBatteryConfig = advanceBatteryConfig,
                biosDataType = BiosDataType.AdvanceBatteryConfig
            };
        }

        /// <summary>
        /// Stores the relevant returns of the DA call into this object from the supplied data
        /// NOTE: This always returns the Charge Mode regardless of the command type
        /// </summary>
        /// <param name="biosData">the SMBIOS call data</param>
        public void ParseBiosData(MarshalBiosData biosData)
        {
            // Status becomes NoError only when the returned status is zero; otherwise it keeps its
            // prior value, Unknown by default, which callers treat as failure.
            if (biosData.Status == 0x0) // BIOSINTF_SUCCESS
            {
                Status = CommandReturnCode.NoError;
            }

            // Copying happens whatever the status, so ChargeMode is overwritten by the returned
            // byte even when the call reported an error.
            _BattProps.ChargingMode  = ChargeMode = (ChargingModes)biosData.advanceBatteryConfig.m_nChargingMode;
            _BattProps.CurrentStartChargeLimit = biosData.advanceBatteryConfig.m_nStartChrgLimit;
            _BattProps.CurrentStopChargeLimit = biosData.advanceBatteryConfig.m_nStopChrgLimit;
        }
    }
}
