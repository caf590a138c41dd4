using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// SMBIOS type 22 (Portable Battery) table, or an inactive (type 126) battery table with a 0x16xx handle.
    /// </summary>
    internal class SmbiosTablePortableBattery : SmbiosTable
    {
        /// <summary>
        /// Bits of the battery options byte of the class 8 health answer.
        /// </summary>
        internal static class WARN_BATTERY_HEALTH
        {
            public const byte HEALTH = 0x01;
            public const byte FAILURE = 0x02;
        }

        public string Location { get; private set; } = string.Empty;
        public string Manufacturer { get; private set; } = string.Empty;
        public string ManufactureDate { get; private set; } = string.Empty;
        public string SerialNumber { get; private set; } = string.Empty;
        public string DeviceName { get; private set; } = string.Empty;
        public string DeviceChemistry { get; private set; } = string.Empty;
        public int DesignCapacity { get; private set; }
        public int DesignVoltage { get; private set; }
        public int MaximumErrorInBatteryData { get; private set; }
        public int DesignCapacityMultiplier { get; private set; }
        public int BatteryNumber { get; private set; }
        public string PiecePartId { get; private set; } = string.Empty;
        public bool IsActive { get; private set; }

        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Battery: " + BatteryNumber + " " + DeviceName + " " + SerialNumber + Environment.NewLine);
            return sb.ToString();
        }

        public override int Parse(byte[] smbiosData, int offset)
        {
            int newOffset = base.Parse(smbiosData, offset);
            var t = ByteMapper.BytesToStruct<SMBIOS_TABLE_PORTABLE_BATTERY>(smbiosData, offset);

            this.IsActive = this.Type == (byte)SmbiosTableTypeEnum.PortableBattery;
            this.Location = GetString(t.LocationStringIndex);
            this.Manufacturer = GetString(t.ManufacturerStringIndex);
            this.DeviceName = GetString(t.DeviceNameStringIndex);

            // The SBDS fields stand in where the SMBIOS strings are absent (SMBIOS 2.2+).
            this.ManufactureDate = t.ManufactureDateStringIndex != 0
                ? GetString(t.ManufactureDateStringIndex)
                : string.Format("{0:0000}-{1:00}-{2:00}", 1980 + (t.SbdsManufactureDate >> 9), (t.SbdsManufactureDate >> 5) & 0x0F, t.SbdsManufactureDate & 0x1F);
            this.SerialNumber = t.SerialNumberStringIndex != 0 ? GetString(t.SerialNumberStringIndex) : t.SbdsSerialNumber.ToString("X4");
            this.DeviceChemistry = t.DeviceChemistry == (byte)PortableBatteryDeviceChemistryEnum.Unknown && t.SbdsDeviceChemistryStringIndex != 0
                ? GetString(t.SbdsDeviceChemistryStringIndex)
                : ((PortableBatteryDeviceChemistryEnum)t.DeviceChemistry).ToString();

            this.DesignCapacity = t.DesignCapacity;
            this.DesignVoltage = t.DesignVoltage;
            this.MaximumErrorInBatteryData = t.MaximumErrorInBatteryData;
            this.DesignCapacityMultiplier = t.DesignCapacityMultiplier;

            // OEM-specific area: battery slot number, and the piece part id as its string index.
            this.BatteryNumber = t.OemSpecific1;
            this.PiecePartId = GetString(t.OemSpecific2);

            return newOffset;
        }

        private string GetString(byte index) => index < this.Strings.Count ? this.Strings[index] : string.Empty;
    }
}
