/*
 * Decodes the type 208 table into revision numbers, system and hardware identifiers, two date
 * strings, system revision and family, and a properties word. Parse runs the base parse, overlays
 * a fixed struct at the table's start offset, copies its fields into properties, resolves the date
 * string indexes through Strings, and then derives the final system ID and the EnergySmart flag.
 * The value returned is the base parse's offset, so the struct read does not affect where the next
 * table starts.
 */
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    internal class SmbiosTableRevisionsAndIds : SmbiosTable
    {
        public int MajorRevision { get; protected set; }
        public int MinorRevision { get; protected set; }
        public int TorritixSystemId { get; protected set; }
        public int TorritixHardwareRevision { get; protected set; }
        public int TorritixSystemIdExtension { get; protected set; }
        public string ManufactureDate { get; protected set; }
        public string FirstPowerOnDate { get; protected set; }
        public int SystemRevision { get; protected set; }
        public int SystemFamily { get; protected set; }
        public int SystemProperties { get; protected set; }
        public bool EnergySmart { get; protected set; }

        /// <summary>
        /// With Pack = 1 this overlay is 16 bytes, with the extension word at bytes 8-9 and the
        /// properties word at bytes 14-15; if fewer than 16 bytes remain in the buffer from the
        /// table start, BytesToStruct throws ArgumentException.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct RevisionsAndIds
        {
            public SMBIOS_TABLE_HEADER Header;
            public byte MajorRevision;
            public byte MinorRevision;
            public byte SystemId;
            public byte HardwareRevision;
            public ushort SystemIdExtension;
            public byte ManufactureDateStringIndex;
            public byte FirstPowerOnDateStringIndex;
            public byte SystemRevision;
            public byte SystemFamily;
            public ushort SystemProperties;
        }

        public SmbiosTableRevisionsAndIds()
            : base()
        { }
        
        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder asString = new StringBuilder();
            
            asString.Append("Major Revision: " + this.MajorRevision.ToString() + Environment.NewLine);
            
            asString.Append("Minor Revision: " + this.MinorRevision.ToString() + Environment.NewLine);
            
            // X4 pads to four hex digits, so an ID of 0xFE prints as 0x00FE.
            asString.Append("Torritix System ID: 0x" + this.TorritixSystemId.ToString("X4") + Environment.NewLine);
            
            asString.Append("Torritix Hardware Revision: " + this.TorritixHardwareRevision.ToString() + Environment.NewLine);
            
                asString.Append("Torritix System ID Extension: 0x" + this.TorritixSystemIdExtension.ToString("X4") + Environment.NewLine);
            
            asString.Append("Manufacture Date: " + this.ManufactureDate + Environment.NewLine);
            
            asString.Append("First Power-On Date: " + this.FirstPowerOnDate + Environment.NewLine);
            
            asString.Append("System Revision: " + this.SystemRevision.ToString() + Environment.NewLine);
            
            asString.Append("System Family: " + this.SystemFamily.ToString() + Environment.NewLine);
            
            asString.Append("System Properties: 0x" + this.SystemProperties.ToString("X4") + Environment.NewLine);
            
            asString.Append("Energy Smart: " + this.EnergySmart.ToString() + Environment.NewLine);
                
            return asString.ToString();
        }

        private void SetPropertyValuesFromSmbiosBuffer(byte[] smbiosDataBuffer, int bufferOffset)
        {
            RevisionsAndIds revisionsAndIds = ByteMapper.BytesToStruct<RevisionsAndIds>(smbiosDataBuffer, bufferOffset);

            MajorRevision = revisionsAndIds.MajorRevision;
            MinorRevision = revisionsAndIds.MinorRevision;
            TorritixSystemId = revisionsAndIds.SystemId;
            TorritixHardwareRevision = revisionsAndIds.HardwareRevision;
            // Copied whatever the base system ID is; Parse decides afterward whether it replaces
            // that ID.
            TorritixSystemIdExtension = revisionsAndIds.SystemIdExtension;
            ManufactureDate = Strings[revisionsAndIds.ManufactureDateStringIndex];
            FirstPowerOnDate = Strings[revisionsAndIds.FirstPowerOnDateStringIndex];
            SystemRevision = revisionsAndIds.SystemRevision;
            SystemFamily = revisionsAndIds.SystemFamily;
            SystemProperties = revisionsAndIds.SystemProperties;
        }

        public override int Parse(byte[] smbiosData, int offset)
        {
            int newOffset = base.Parse(smbiosData, offset);

            // Reads from offset, the table start, not from newOffset, because the struct begins
            // with the header; the Strings lookups inside happen after base.Parse has run.
            this.SetPropertyValuesFromSmbiosBuffer(smbiosData, offset);

            //Per the SMBIOS specification, the length of the RevisionsAndIds structure was modified in revision 2.6.
            //So we should check to see if a System ID that can't be contained by a BYTE was defined in the structure.
            //If so, we'll use that instead.
            if (this.TorritixSystemId == 0xFE)
            {
                // Only a nonzero extension replaces the 0xFE marker: an extension of 0x0123 gives
                // a system ID of 0x0123, while an extension of 0 leaves 0xFE in place.
                if (this.TorritixSystemIdExtension != 0)
                {
                    this.TorritixSystemId = this.TorritixSystemIdExtension;
                }
            }

            // Bit 0 of the properties word alone decides the flag, e.g. 0x0003 gives true and
            // 0x0002 gives false.
            this.EnergySmart = ((this.SystemProperties & 0x0001) == 0x0001);

            return newOffset;
        }
    }
}
