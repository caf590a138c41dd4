/*
 * Holds a token's ID, location and value as plain settable numbers and formats them as hex text.
 */
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    public class SmbiosToken
    {
        public uint ID { get; set; }
        public uint Location { get; set; }
        public uint Value { get; set; }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // X4 pads to four digits, e.g. an ID of 26 prints as 0x001A.
            return string.Format("Token ID: 0x{0:X4}, Token Location: 0x{1:X4}, Token Value: 0x{2:X4}", ID, Location, Value);
        }
    }
}
