using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// Generic superclass for an SMBIOS table. Serves as the basis for all auto-magic
    /// SMBIOS table parsing.
    /// </summary>
    public class SmbiosTable
    {
        private byte _type;
        private byte _length;
        private ushort _handle;
        private byte[] _rawTableData;
        private List<String> _stringArray;

        /// <summary>
        /// The value of the TYPE member in the SMBIOS_TABLE_HEADER struct.
        /// </summary>
        public byte Type
        {
            get
            {
                return _type;
            }
            protected set
            {
                _type = value;
            }
        }

        /// <summary>
        /// The size (in bytes) of the formatted area of the table.
        /// </summary>
        public byte Length
        {
            get
            {
                return _length;
            }
            protected set
            {
                _length = value;
            }
        }

        /// <summary>
        /// The value of the HANDLE member in the SMBIOS_TABLE_HEADER struct.
        /// </summary>
        public ushort Handle
        {
            get
            {
                return _handle;
            }
            protected set
            {
                _handle = value;
            }
        }

        /// <summary>
        /// An array of bytes representing the complete raw data of the parsed SMBIOS table (including strings).
        /// </summary>
        public byte[] RawTableData
        {
            get
            {
                return _rawTableData;
            }
            protected set
            {
                _rawTableData = value;
            }
        }

        /// <summary>
        /// The list of strings parsed from the end of the SMBIOS table.
        /// </summary>
        public List<string> Strings
        {
            get
            {
                return _stringArray;
            }
        }

        /// <summary>
        /// Public constructor to create instance of a SmbiosTable.
        /// </summary>
        public SmbiosTable()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes values for all of the public properties.
        /// </summary>
        private void Initialize()
        {
            _type = 0;
            _length = 0;
            _rawTableData = null;
            // SMBIOS string references are 1-based and 0 means "no string". This placeholder lets
            // a raw index be used directly, and index 0 resolves to "".
            _stringArray = new List<string>();

            // defines an empty string at the 0-index of the strings array
            _stringArray.Add("");
        }

        /// <summary>
        /// Base-class implementation of the Parse method for an SMBIOS table.
        /// </summary>
        /// <param name="smbiosData">SMBIOS records as a byte array.</param>
        /// <param name="offset">Specifies the starting offset in the byte array.</param>
        /// <returns>The calculated offset of the end of the parsed table.</returns>
        public virtual int Parse(byte[] smbiosData, int offset)
        {
            // The table start is kept because offset is reused for the end of the string section.
            int startingOffset = offset;

            // Offset equal to the length passes here, but the header size check below rejects it.
            if (offset > smbiosData.Length)
            {
                throw new Exception(string.Format("Offset ({0}) out of range ({1}).", offset, smbiosData.Length));
            }

            int SMBIOS_TABLE_SIZE = System.Runtime.InteropServices.Marshal.SizeOf(typeof(SMBIOS_TABLE_HEADER));

            // The full header must fit before BytesToStruct reads it.
            if (offset + SMBIOS_TABLE_SIZE > smbiosData.Length)
            {
                throw new Exception(string.Format("An invalid byte array (byte[]) was detected. Expecting at least {0} byte(s); received {1} bytes.", 
                                    offset + SMBIOS_TABLE_SIZE, smbiosData.Length));
            }

            SMBIOS_TABLE_HEADER header = ByteMapper.BytesToStruct<SMBIOS_TABLE_HEADER>(smbiosData, offset);
            this.Type = header.Type;
            this.Length = header.Length;
            this.Handle = header.Handle;

            // The string section starts right after the formatted area. Length counts from the
            // table start, header included.
            offset = ParseStringTable(smbiosData, startingOffset + this.Length);

            // The string section always takes at least one terminator byte. An end at or before
            // its start means the data is corrupt.
            if (offset <= (startingOffset + this.Length))
            {
                throw new Exception("Error in SMBIOS tables.");
            }

            // now that we know the starting and end offset, we can make a copy of the RawTableData.
            this.RawTableData = new byte[offset - startingOffset];
            // The copy covers the formatted area, the strings and their terminators.
            System.Buffer.BlockCopy(smbiosData, startingOffset, this.RawTableData, 0, this.RawTableData.Length);

            return offset;
        }

        /// <summary>
        /// Implementation left to the concrete class.
        /// </summary>
        /// <returns>A formatted string representation of the concrete class member variables.</returns>
        [ExcludeFromCodeCoverage]
        protected virtual string FormattedAreaToString()
        {
            return null;
        }

        /// <summary>
        /// Parses the string table included with the SMBIOS table.
        /// </summary>
        /// <param name="smbiosData">All of the parsed SMBIOS table.</param>
        /// <param name="offset">The starting offset of the string table.</param>
        /// <returns>The calculated offset of the end of the string table.</returns>
        private int ParseStringTable(byte[] smbiosData, int offset)
        {
            // Strings end in single zeros and the section ends in two consecutive zeros. "AB\0\0"
            // adds "AB" and returns the offset just past both zeros. An empty section "\0\0"
            // returns start + 2.
            StringBuilder sb = new StringBuilder();
            int nullCount = 0;

            // The scan stops one byte short of the end. Data without a double zero ends the loop
            // wherever the bytes run out.
            while (offset < smbiosData.Length - 1 && nullCount < 2)
            {
                while (offset < smbiosData.Length && smbiosData[offset] != 0)
                {
                    // Each byte maps straight to a char, with no text encoding applied.
                    sb.Append((char)smbiosData[offset]);
                    ++offset;
                    nullCount = 0;
                }

                // The length check happens before Trim, so a whitespace-only string is still added
                // as "" and keeps later indexes aligned.
                if (sb.Length > 0)
                {
                    _stringArray.Add(sb.ToString().Trim());
                    sb.Clear();
                }

                // this will increment to 2 after we advance to the end of the string table.
                ++nullCount;

                ++offset;
            }

            return offset;
        }

        /// <summary>
        /// Provides a formatted string of the raw buffer.
        /// </summary>
        /// <returns>A string representing the formatted raw buffer.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Table Type: 0x" + this.Type.ToString("X2") + Environment.NewLine);
            sb.Append("Table Length: " + this.Length.ToString() + Environment.NewLine);
            sb.Append("Table Handle: 0x" + this.Handle.ToString("X4") + Environment.NewLine);

            String tmpStr = FormattedAreaToString();
            if (tmpStr != null)
            {
                sb.Append(tmpStr);
            }

            if (this.Strings.Count > 1)
            {
                sb.Append("Strings:" + Environment.NewLine);

                // Index 0 is the placeholder, so printing starts at 1.
                for (int i = 1; i < this.Strings.Count; i++)
                {
                    sb.Append("\t\"" + this.Strings[i] + "\"" + Environment.NewLine);
                }
            }

            return sb.ToString();
        }

    }
}
