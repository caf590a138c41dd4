using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// Class to parse the SMBIOS calling interface table.
    /// </summary>
    public class SmbiosTableCallingInterface : SmbiosTable
    {
        /// <summary>
        /// These fields are set by Parse and are zero until it runs.
        /// </summary>
        public ushort CommandIoAddress;
        public byte CommandIoCode;
        public UInt32 SupportedCommands;

        public List<SmbiosToken> TokenList = new List<SmbiosToken>();

        private Dictionary<UInt32, SmbiosToken> TokenDictionary = new Dictionary<uint, SmbiosToken>();


        // Marshal.SizeOf isn't  working quite like you would expect.  We would likely execute faster and cleaner by
        // just doing manual calculations this in this class and inside the BytesToStruct conversion.
        private int SIZE_OF_CALLING_INTERFACE_STRUCT = Marshal.SizeOf(typeof(SMBIOS_TABLE_CALLING_INTERFACE));
        /// <summary>
        /// Both sizes come from the marshalled layout and are computed once per instance.
        /// </summary>
        private int SIZE_OF_SMBIOS_TOKEN_STRUCT = Marshal.SizeOf(typeof(SMBIOS_TOKEN));

        /// <summary>
        /// Default constructor for SmbiosTableCallingInterface.
        /// </summary>
        public SmbiosTableCallingInterface()
            : base()
        {
        }

        /// <summary>
        /// Provides a string rep of the beginning of the calling interface table.
        /// </summary>
        /// <returns>A string representation of this table's data.</returns>
        [ExcludeFromCodeCoverage]
        protected override string FormattedAreaToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Command IO Address: 0x" + this.CommandIoAddress.ToString("X4"));
            sb.Append(Environment.NewLine);

            sb.Append("Command IO Code: 0x" + this.CommandIoCode.ToString("X2"));
            sb.Append(Environment.NewLine);

            sb.Append("Supported Commands: 0x" + this.SupportedCommands.ToString("X8"));
            // The value is shown as 32 binary digits with bit 31 on the left, so class bits can be
            // read by position.
            string formattedString = Convert.ToString((Int64)this.SupportedCommands, 2).PadLeft(32, '0');
            sb.Append(" (" + formattedString + ")");
            sb.Append(Environment.NewLine);

            // Iterate the TokenList and convert the inner data to a string.
            sb.Append("Tokens:" + Environment.NewLine);

            foreach (SmbiosToken token in this.TokenList)
            {
                sb.Append("\t" + token.ToString() + Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses the CallingInterface table.
        /// </summary>
        /// <param name="smbiosDataBuffer">Bytearray containing the interface table.</param>
        /// <param name="offset">Offset of the table within the bytearray.</param>
        /// <returns>The calculated offset of the end of the parsed table.</returns>
        public override int Parse(byte[] smbiosDataBuffer, int offset)
        {
            // The base parse supplies the end of the string section, which bounds the token scan.
            int newOffset = base.Parse(smbiosDataBuffer, offset);

            SMBIOS_TABLE_CALLING_INTERFACE tmpCallingInterface = ByteMapper.BytesToStruct<SMBIOS_TABLE_CALLING_INTERFACE>(smbiosDataBuffer, offset);

            CommandIoAddress = tmpCallingInterface.CommandIoAddress;
            CommandIoCode = tmpCallingInterface.CommandIoCode;
            SupportedCommands = tmpCallingInterface.SupportedCommands;                               

            // Tokens are parsed only when the formatted area holds the fixed part plus at least
            // one token.
            if (tmpCallingInterface.Header.Length >= (SIZE_OF_CALLING_INTERFACE_STRUCT + SIZE_OF_SMBIOS_TOKEN_STRUCT))
            {
                // Tokens start right after the fixed calling-interface fields.
                this.ParseTokens(smbiosDataBuffer, offset + SIZE_OF_CALLING_INTERFACE_STRUCT, newOffset);
            }

            return newOffset;
        }

        /// <summary>
        /// Queries the parsed table to determine if a specific type of command is supported.
        /// </summary>
        /// <param name="classValue">Supported Class ID.</param>
        /// <returns>TRUE if the class ID is supported, FALSE if not.</returns>
        public bool IsClassSupported(int classValue)
        {
            // Example: class 3 gives mask 0x8. A long shift uses only the low six bits of the
            // count, so 64 tests bit 0. Classes 32-63 are always false because SupportedCommands
            // has 32 bits.
            Int64 mask = 1L << classValue;

            bool supported = ((Int64)SupportedCommands & mask) == mask;

            return supported;
        }

        /// <summary>
        /// Helper method to parse and create list of supported SmbiosTokens.
        /// </summary>
        /// <param name="smbiosData">Bytearray containing the interface table.</param>
        /// <param name="startingOffset">The offset (based off of the table) at which the tokens start.</param>
        /// <param name="endingOffset">The ending offset of the SMBIOS table.</param>
        private void ParseTokens(byte[] smbiosData, int startingOffset, int endingOffset)
        {
            SmbiosToken tmpToken;
            int tmpOffset = startingOffset;
            bool foundEndOfTokenList = false;

            // The strict < means a token ending exactly at endingOffset is not read. The scan also
            // stops at the 0xFFFF terminator.
            while (((tmpOffset + SIZE_OF_SMBIOS_TOKEN_STRUCT) < endingOffset) && (foundEndOfTokenList == false))
            {
                // Get the singular token
                SMBIOS_TOKEN tmpRawToken = ByteMapper.BytesToStruct<SMBIOS_TOKEN>(smbiosData, tmpOffset);
                tmpOffset += SIZE_OF_SMBIOS_TOKEN_STRUCT;

                // Id of 0xFFFF marks the end of the list
                if (tmpRawToken.Id == 0xFFFF)
                {
                    foundEndOfTokenList =  true;
                }
                else
                {
                    // Tokens keep table order, and duplicate IDs are all kept.
                    tmpToken = new SmbiosToken();

                    tmpToken.ID = tmpRawToken.Id;
                    tmpToken.Location = tmpRawToken.Location;
                    tmpToken.Value = tmpRawToken.Value;

                    this.TokenList.Add(tmpToken);
                }
            }
        }
    }
}
