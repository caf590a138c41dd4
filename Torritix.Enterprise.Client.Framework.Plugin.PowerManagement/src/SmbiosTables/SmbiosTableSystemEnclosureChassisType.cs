/*
 * Decodes the type 3 enclosure table by overlaying SMBIOS_TABLE_CHASSIS_TYPE at the table's start
 * offset after the base parse. The chassis byte is split into a 7-bit type and a lock flag.
 * Docking stations keep only the manufacturer, type and lock flag; other types also get version,
 * serial number, asset tag, state bytes, power cord count and a portability flag.
 */
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    internal class SmbiosTableSystemEnclosureChassisType : SmbiosTable
    {
        public int ChassisType { get; private set; }
        public bool LockPresent { get; private set; }
        public byte BootupState { get; private set; }
        public byte PowerSupplyState { get; private set; }
        public byte ThermalState { get; private set; }
        public byte SecurityStatus { get; private set; }
        public int NumberOfPowerCords { get; private set; }
        public bool IsPortable { get; private set; }
        /// <summary>
        /// Starting as empty means string properties that Parse leaves unset, as for a docking
        /// station, read as empty rather than null.
        /// </summary>
        public string Manufacturer { get; private set; } = string.Empty;
        public string Version { get; private set; } = string.Empty;
        public string SerialNumber { get; private set; } = string.Empty;
        public string AssetTag { get; private set; } = string.Empty;

        private const int TYPE_PORTABLE = 0x08;
        private const int TYPE_LAPTOP = 0x09;
        private const int TYPE_NOTEBOOK = 0x0A;
        private const int TYPE_DOCKING_STATION = 0x0C;
        private const int TYPE_SUBNOTEBOOK = 0x0E;
        private const byte CHASSIS_TYPE_BITMASK = 0x7F;
        private const byte CHASSIS_LOCK_BITMASK = 0x80;

        public SmbiosTableSystemEnclosureChassisType()
            : base()
        {}

        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder asString = new StringBuilder();
            
            asString.AppendLine();

            return asString.ToString();
        }

        public override int Parse(byte[] smbiosDataBuffer, int offset)
        {
            int newOffset = base.Parse(smbiosDataBuffer, offset);

            // Read from offset, the table start; the struct is 19 bytes with Pack = 1, so a buffer
            // that ends sooner from here makes this throw ArgumentException.
            var chassisInfoStruct = ByteMapper.BytesToStruct<SMBIOS_TABLE_CHASSIS_TYPE>(smbiosDataBuffer, offset);
                
            this.Manufacturer = this.Strings[chassisInfoStruct.Manufacturer];

            // Bit 7 is stripped here and reported separately as LockPresent: a raw byte of 0x8A
            // gives type 0x0A (notebook) and a lock flag of true.
            this.ChassisType = chassisInfoStruct.ChassisType & CHASSIS_TYPE_BITMASK;

            this.LockPresent = (CHASSIS_LOCK_BITMASK == (chassisInfoStruct.ChassisType & CHASSIS_LOCK_BITMASK));

            // For a docking station the state bytes and NumberOfPowerCords stay 0 and IsPortable
            // stays false.
            if (this.ChassisType != TYPE_DOCKING_STATION)
            {
                this.Version = this.Strings[chassisInfoStruct.Version];
                this.SerialNumber = this.Strings[chassisInfoStruct.SerialNumber];
                this.AssetTag = this.Strings[chassisInfoStruct.AssetTag];
                this.BootupState = chassisInfoStruct.BootupState;
                this.PowerSupplyState = chassisInfoStruct.PowerSupplyState;
                this.ThermalState = chassisInfoStruct.ThermalState;
                this.SecurityStatus = chassisInfoStruct.SecurityStatus;
                this.NumberOfPowerCords = chassisInfoStruct.NumberOfPowerCords;

                switch (this.ChassisType)
                {
                    // Only these four types count as portable; e.g. 0x09 (laptop) sets IsPortable,
                    // while 0x03 does not.
                    case TYPE_PORTABLE:
                    case TYPE_LAPTOP:
                    case TYPE_NOTEBOOK:
                    case TYPE_SUBNOTEBOOK:
                        {
                            this.IsPortable = true;
                        break;
                    }
                    default:
                        {
                            this.IsPortable = false;
                            break;
                        }
                }
            }

            return newOffset;
        }
    }
}
