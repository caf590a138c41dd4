/*
 * Decodes the type 1 system information table: four string indexes resolved through Strings, a
 * 16-byte UUID, a wake-up type byte, and SKU and family string indexes. Parse runs the base parse,
 * overlays SystemInfoStruct at the table start, maps the wake-up byte onto SystemWakeUpType when
 * it is in range, and builds UuidAsGuid from the text that GetUuidString produces.
 * FormattedAreaToString reuses the same UUID text and the mapped wake-up name.
 */
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    internal class SmbiosTableSystemInformation : SmbiosTable
    {
        private const int BYTES_IN_UUID = 16;

        public string Manufacturer { get; protected set; }
        public string ProductName { get; protected set; }
        public string Version { get; protected set; }
        public string SerialNumber { get; protected set; }
        public byte[] Uuid { get; protected set; }
        public byte WakeUpType { get; protected set; }
        public string SkuNumber { get; protected set; }
        public string Family { get; protected set; }
        public SystemWakeUpType WakeUpTypeEnum { get; protected set; }
        public Guid UuidAsGuid { get; protected set; }

        /// <summary>
        /// Byte positions of each field from the table start, matching SystemInfoStruct with Pack =
        /// 1: the UUID spans bytes 8 to 23 and the struct ends after byte 26.
        /// </summary>
        private enum TableOffsets
        {
            ManufacturerOffset = 4,
            ProductNameOffset = 5,
            VersionOffset = 6,
            SerialNumberOffset = 7,
            UuidOffset = 8,
            WakeUpTypeOffset = 24,
            SkuNumberOffset = 25,
            FamilyOffset = 26
        }

        public enum SystemWakeUpType
        {
            Reserved = 0x00,
            Other = 0x01,
            Unknown = 0x02,
            APM_Timer = 0x03,
            Modem_Ring = 0x04,
            LAN_Remote = 0x05,
            Power_Switch = 0x06,
            PCI_PME_Number = 0x07,
            AC_Power_Restored = 0x08
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SystemInfoStruct
        {
            public SMBIOS_TABLE_HEADER Header;
            public byte ManufacturerStringIndex;
            public byte ProductNameStringIndex;
            public byte VersionStringIndex;
            public byte SerialNumberStringIndex;
            public ulong UuidQword1;
            public ulong UuidQword2;
            public byte WakeUpType;
            public byte SkuNumberStringIndex;
            public byte FamilyStringIndex;
        }

        public SmbiosTableSystemInformation() : base()
        {
            // A zeroed 16-byte array lets GetUuidString run before Parse without indexing past the
            // end, and Unknown is the wake-up fallback that Parse keeps for out-of-range bytes.
            this.Uuid = new byte[BYTES_IN_UUID];
            this.WakeUpTypeEnum = SystemWakeUpType.Unknown;
        }

        /// <summary>
        /// Renders the UUID as braced hex text, with the first three groups byte-reversed and the
        /// last two in table order: bytes 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF give
        /// {33221100-5544-7766-8899-AABBCCDDEEFF}.
        /// </summary>
        private string GetUuidString()
        {
            StringBuilder uuidString = new StringBuilder();

            uuidString.Append("{");
            uuidString.Append(this.Uuid[3].ToString("X2"));
            uuidString.Append(this.Uuid[2].ToString("X2"));
            uuidString.Append(this.Uuid[1].ToString("X2"));
            uuidString.Append(this.Uuid[0].ToString("X2"));
            uuidString.Append("-");
            uuidString.Append(this.Uuid[5].ToString("X2"));
            uuidString.Append(this.Uuid[4].ToString("X2"));
            uuidString.Append("-");
            uuidString.Append(this.Uuid[7].ToString("X2"));
            uuidString.Append(this.Uuid[6].ToString("X2"));
            uuidString.Append("-");
            uuidString.Append(this.Uuid[8].ToString("X2"));
            uuidString.Append(this.Uuid[9].ToString("X2"));
            uuidString.Append("-");
            uuidString.Append(this.Uuid[10].ToString("X2"));
            uuidString.Append(this.Uuid[11].ToString("X2"));
            uuidString.Append(this.Uuid[12].ToString("X2"));
            uuidString.Append(this.Uuid[13].ToString("X2"));
            uuidString.Append(this.Uuid[14].ToString("X2"));
            uuidString.Append(this.Uuid[15].ToString("X2"));
            uuidString.Append("}");

            return uuidString.ToString();
        }

        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder asString = new StringBuilder();

            asString.Append("Manufacturer: " + this.Manufacturer + Environment.NewLine);

            asString.Append("Product Name: " + this.ProductName + Environment.NewLine);
            
            asString.Append("Version: " + this.Version + Environment.NewLine);
            
            asString.Append("Serial Number: " + this.SerialNumber + Environment.NewLine);
            
            asString.Append("UUID: " + GetUuidString() + Environment.NewLine);

            // Prints the raw byte followed by its mapped name, e.g. 6 (Power_Switch).
            asString.Append("Wake Up Type: " + this.WakeUpType + " (" + this.WakeUpTypeEnum.ToString() + ")" + Environment.NewLine);
            
            asString.Append("SKU Number: " + this.SkuNumber + Environment.NewLine);
            
            asString.Append("Family: " + this.Family + Environment.NewLine);
            
            asString.Append("UuidAsGuid: " + this.UuidAsGuid.ToString() + Environment.NewLine);

            return asString.ToString();
        }

        private void SetPropertyValuesFromSmbiosBuffer(byte[] smbiosDataBuffer, int bufferOffset)
        {
            SystemInfoStruct systemInformation = ByteMapper.BytesToStruct<SystemInfoStruct>(smbiosDataBuffer, bufferOffset);

            Manufacturer = this.Strings[systemInformation.ManufacturerStringIndex];
            ProductName = this.Strings[systemInformation.ProductNameStringIndex];
            Version = this.Strings[systemInformation.VersionStringIndex];
            SerialNumber = this.Strings[systemInformation.SerialNumberStringIndex];

            this.Uuid = new byte[BYTES_IN_UUID];
            // The marshaller reads each qword and BitConverter.GetBytes writes it back in the same
            // machine byte order, so Uuid ends up holding the table's 16 UUID bytes in their
            // original sequence.
            byte[] guidQword1 = BitConverter.GetBytes(systemInformation.UuidQword1);
            Buffer.BlockCopy(guidQword1, 0, this.Uuid, 0, guidQword1.Length);
            byte[] guidQword2 = BitConverter.GetBytes(systemInformation.UuidQword2);
            // The second qword lands at index 8, the length of the first, filling bytes 8 to 15.
            Buffer.BlockCopy(guidQword2, 0, this.Uuid, guidQword2.Length, guidQword2.Length);

            WakeUpType = systemInformation.WakeUpType;

            SkuNumber = this.Strings[systemInformation.SkuNumberStringIndex];
            Family = this.Strings[systemInformation.FamilyStringIndex];
        }

        public override int Parse(byte[] smbiosData, int offset)
        {
            int newOffset = base.Parse(smbiosData, offset);

            // Reads from offset, the table start, because the struct includes the header.
            this.SetPropertyValuesFromSmbiosBuffer(smbiosData, offset);

            // Only bytes 0 to 8 have names; anything higher, e.g. 0x0A, leaves WakeUpTypeEnum at
            // Unknown from the constructor.
            if (this.WakeUpType >= (byte)SystemWakeUpType.Reserved && this.WakeUpType <= (byte)SystemWakeUpType.AC_Power_Restored)
            {
                this.WakeUpTypeEnum = (SystemWakeUpType)this.WakeUpType;
            }

            // Parses the braced text back into a Guid, so UuidAsGuid shows the same digit groups,
            // though in Guid's default lowercase form without braces.
            UuidAsGuid = new Guid(this.GetUuidString());

            return newOffset;
        }
    }
}
