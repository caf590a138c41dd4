using System;
using System.Runtime.InteropServices;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios
{
    //All Torritix SMBIOS tables must start with a table header as defined by the SMBIOS specification
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SMBIOS_TABLE_HEADER
    {
        /// <summary>
        /// Four bytes with Pack = 1: Type at 0, Length at 1, Handle at 2 to 3. Length covers only
        /// the formatted area, and the table's strings follow it.
        /// </summary>
        public byte       Type;         // Table ID.
        public byte       Length;       // Length of Table
        public ushort     Handle;       // Table Handle.
    }

    //Type=3 System Enclosure or Chassis
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SMBIOS_TABLE_CHASSIS_TYPE
    {
        /// <summary>
        /// With Pack = 1, OemDefined sits at byte 13, Height at 17 and NumberOfPowerCords at 18, so
        /// reading this needs 19 bytes from the table start.
        /// </summary>
        public SMBIOS_TABLE_HEADER      Header;                   // Table ID.
        public byte                     Manufacturer;             // Structure String index for the manufacturer name (i.e. "Torritix Inc.")
        public byte                     ChassisType;              // Description of chassis type.
        public byte                     Version;                  // Structure String index for the version (i.e. "Fam12")
        public byte                     SerialNumber;             // Structure String index for the serial number
        public byte                     AssetTag;                 // Structure String index for the asset tag (same as the service tag)
        public byte                     BootupState;              // The operational status of the system during last boot
        public byte                     PowerSupplyState;         // The operational status of the system power supply
        public byte                     ThermalState;             // The operational status of the system cooling system
        public byte                     SecurityStatus;           // The operational status of the system security characteristics
        public uint                     OemDefined;               // A value provided by manufacturers to identify an OEM—defined enclosure or chassis types
        public byte                     Height;                   // The height in 'U's of the enclosure or chassis
        public byte                     NumberOfPowerCords;       // The number of power cords in the system
    }

    //OEM Tokens
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SMBIOS_TOKEN
    {
        /// <summary>
        /// Six bytes per token; SmbiosToken holds the same three fields widened to uint.
        /// </summary>
        public ushort     Id;           // Token ID.
        public ushort     Location;     // Location of token.
        public ushort     Value;        // Token value. 
    }

    //OEM Type=177 Miscellaneous BIOS Feature Flags
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SMBIOS_TABLE_MISCELLANEOUS_BIOS_FLAGS
    {
        /// <summary>
        /// Twelve bytes with Pack = 1: the header plus four 16-bit flag words.
        /// </summary>
        public SMBIOS_TABLE_HEADER                  Header;               // Table ID.
        public ushort                               Flags0;               // Miscellaneous BIOS Flags 0
        public ushort                               Flags1;               // Miscellaneous BIOS Flags 1
        public ushort                               Flags2;               // Miscellaneous BIOS Flags 2 -- reserved
        public ushort                               Flags3;               // Miscellaneous BIOS Flags 3 -- reserved
    };

    
    //OEM Type=22 Portable Battery
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SMBIOS_TABLE_PORTABLE_BATTERY
    {
        /// <summary>
        /// With Pack = 1 this struct is 26 bytes (0x1A), the minimum table length the parser checks
        /// before reading an inactive table as a battery.
        /// </summary>
        public SMBIOS_TABLE_HEADER Header;                           // Table ID.
        public Byte LocationStringIndex;
        public Byte ManufacturerStringIndex;
        public Byte ManufactureDateStringIndex;
        public Byte SerialNumberStringIndex;
        public Byte DeviceNameStringIndex;
        public Byte DeviceChemistry;                                 // 0x03 - Lead Acid, 0x04 - Nickel Cadmium, 0x05 - Nickel metal hybrid, 0x06 - Lithium ion, 0x07 - Zinc air, 0x08 - Lithium Polymer.
        public UInt16 DesignCapacity;
        public UInt16 DesignVoltage;
        public Byte SbdsVersionNumberStringIndex;                    // SBDS Specification Version Number
        public Byte MaximumErrorInBatteryData;                       // Maximum Error (in %) in Battery Data         
        public UInt16 SbdsSerialNumber;                              // SBDS Serial Number
        public UInt16 SbdsManufactureDate;                           // SBDS Manufacture Date
        public Byte SbdsDeviceChemistryStringIndex;
        /// <summary>
        /// As the field comment says, capacity is DesignCapacity times this, so 4000 with a
        /// multiplier of 10 is 40000 mWh.
        /// </summary>
        public Byte DesignCapacityMultiplier;                        // Design Capacity multiplier (to be multiplied by Design Capacity to calculate actual mWh.)
        public Byte OemSpecific1;
        public Byte OemSpecific2;
        public UInt16 OemSpecific3;           
    };
}
