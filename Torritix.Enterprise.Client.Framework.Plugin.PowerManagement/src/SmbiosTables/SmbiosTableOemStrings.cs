using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// Class to parse the SMBIOS OEM String table.
    /// </summary>
    internal class SmbiosTableOemStrings : SmbiosTable
    {
        /// <summary>
        /// Structure for OEM Strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct OemStringsStruct
        {
            /// <summary>
            /// Count is the byte immediately after the header, so Pack = 1 is required.
            /// </summary>
            public SMBIOS_TABLE_HEADER Header;
            public byte Count;
        };

        /// <summary>
        /// Number of instances in the OEM String list.
        /// </summary>
        public Int32 Count
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor for SmbiosTableOemStrings.
        /// </summary>
        public SmbiosTableOemStrings()
            : base()
        {
        }

        /// <summary>
        /// Provides a string rep of the beginning of the OEM string table.
        /// </summary>
        /// <returns>A string representation of this table's data.</returns>
        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Count: " + this.Count.ToString() + Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Parses the OEM String from the table.
        /// </summary>
        /// <param name="smbiosData">Bytearray containing OEM table.</param>
        /// <param name="offset">Offset of the table within the bytearray.</param>
        /// <returns>The calculated offset of the end of the parsed table.</returns>
        public override int Parse(byte[] smbiosData, int offset)
        {
            // The base parse validates the header and fills Strings with the OEM strings.
            var newOffset = base.Parse(smbiosData, offset);

            var tmpOemString = ByteMapper.BytesToStruct<OemStringsStruct>(smbiosData, offset);

            // Count is taken as the table reports it. It is not checked against Strings.Count,
            // which also includes the placeholder at index 0.
            this.Count = tmpOemString.Count;

            return newOffset;
        }
    }
}
