using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// OEM type 177 table: the miscellaneous BIOS feature flag words.
    /// </summary>
    internal class SmbiosTableMiscellaneousBiosFlags : SmbiosTable
    {
        public ushort Flags0 { get; private set; }
        public ushort Flags1 { get; private set; }

        public override int Parse(byte[] smbiosData, int offset)
        {
            int newOffset = base.Parse(smbiosData, offset);
            var flags = ByteMapper.BytesToStruct<SMBIOS_TABLE_MISCELLANEOUS_BIOS_FLAGS>(smbiosData, offset);
            this.Flags0 = flags.Flags0;
            this.Flags1 = flags.Flags1;
            return newOffset;
        }
    }
}
