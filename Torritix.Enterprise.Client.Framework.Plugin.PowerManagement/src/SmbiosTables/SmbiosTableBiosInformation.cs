using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// Class to parse the SMBIOS BIOS table.
    /// </summary>
    internal class SmbiosTableBiosInformation : SmbiosTable
    {
        /// <summary>
        /// Structure for SMBIOS BIOS table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct BiosInfoStruct
        {
            /// <summary>
            /// Pack = 1 and field order must match the table's byte layout. Any change here shifts
            /// every later field.
            /// </summary>
            public SMBIOS_TABLE_HEADER Header;
            public byte VendorStringIndex;
            public byte BiosVersionStringIndex;
            public ushort BiosStartingAddressSegment;
            public byte BiosReleaseDataStringIndex;
            public byte BiosRomSize;
            /// <summary>
            /// This field is 8 bytes wide.
            /// </summary>
            public ulong BiosCharacteristics;
            public ushort BiosCharacteristicsExtensionBytes;
            public byte BiosMajorRelease;
            public byte BiosMinorRelease;
            public byte EmbeddedControllerFirmwareMajorRelease;
            public byte EmbeddedControllerFirmwareMinorRelease;
        };

        /// <summary>
        /// Vendor String.
        /// </summary>
        public string Vendor
        {
            get;
            set;
        }

        /// <summary>
        /// BIOS Version.
        /// </summary>
        public string BiosVersion
        {
            get;
            set;
        }

        /// <summary>
        /// BIOS start address segment.
        /// </summary>
        public ushort BiosStartingAddressSegment
        {
            get;
            set;
        }

        /// <summary>
        /// Date of BIOS release.
        /// </summary>
        public string BiosReleaseDate
        {
            get;
            set;
        }

        /// <summary>
        /// BIOS ROM size.
        /// </summary>
        public byte BiosRomSize
        {
            get;
            set;
        }

        /// <summary>
        /// BIOS characteristics support.
        /// </summary>
        public ulong BiosCharacteristics
        {
            get;
            set;
        }

        /// <summary>
        /// BIOS character extension.
        /// </summary>
        public ushort BiosCharacteristicExtensionBytes
        {
            get;
            set;
        }

        /// <summary>
        /// BIOS Major Release.
        /// </summary>
        public byte BiosMajorRelease
        {
            get;
            set;
        }

        /// <summary>
        /// Bios Minor Release.
        /// </summary>
        public byte BiosMinorRelease
        {
            get;
            set;
        }

        /// <summary>
        /// EC Firmware Major Release.
        /// </summary>
        public byte EmbeddedControllerFirmwareMajorRelease
        {
            get;
            set;
        }

        /// <summary>
        /// EC Firmware Minor Release.
        /// </summary>
        public byte EmbeddedControllerFirmwareMinorRelease
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor for SmbiosTableBiosInformation.
        /// </summary>
        public SmbiosTableBiosInformation()
            : base()
        {
        }

        /// <summary>
        /// Provides a string rep of the beginning of the table.
        /// </summary>
        /// <returns>A string representation of this table's data.</returns>
        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Vendor: " + this.Vendor + Environment.NewLine);
            sb.Append("BIOS Verson: " + this.BiosVersion + Environment.NewLine);
            sb.Append("BIOS Release Date: " + this.BiosReleaseDate + Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Parses the Bios from the table.
        /// </summary>
        /// <param name="smbiosData">Bytearray containng BIOS table.</param>
        /// <param name="offset">Offset of the table within the bytearray.</param>
        /// <returns>The calculated offset of the end of the parsed table.</returns>
        public override int Parse(byte[] smbiosData, int offset)
        {
            // The base parse runs first. It validates the header and fills Strings before the
            // indexes below are resolved.
            int newOffset = base.Parse(smbiosData, offset);

            // The struct is read from the table start, not from the returned end offset.
            BiosInfoStruct bios = Bios.ByteMapper.BytesToStruct<BiosInfoStruct>(smbiosData, offset);

            // A string index of 0 yields "". An index past the parsed strings throws
            // ArgumentOutOfRangeException.
            this.Vendor = Strings[bios.VendorStringIndex];
            this.BiosVersion = Strings[bios.BiosVersionStringIndex];
            this.BiosReleaseDate = Strings[bios.BiosReleaseDataStringIndex];
            this.BiosMajorRelease = bios.BiosMajorRelease;
            this.BiosMinorRelease = bios.BiosMinorRelease;
            this.BiosRomSize = bios.BiosRomSize;
            this.BiosCharacteristics = bios.BiosCharacteristics;
            this.BiosCharacteristicExtensionBytes = bios.BiosCharacteristicsExtensionBytes;
            this.EmbeddedControllerFirmwareMajorRelease = bios.EmbeddedControllerFirmwareMajorRelease;
            this.EmbeddedControllerFirmwareMinorRelease = bios.EmbeddedControllerFirmwareMinorRelease;
            // The segment value is copied as read, with no conversion to an address.
            this.BiosStartingAddressSegment = bios.BiosStartingAddressSegment;

            return newOffset;
        }
    }
}
