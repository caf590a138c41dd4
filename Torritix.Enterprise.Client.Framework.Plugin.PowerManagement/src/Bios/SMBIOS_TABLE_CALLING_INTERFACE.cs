/*
 * Maps the type 218 calling-interface table; with Pack = 1 its fields sit at byte offsets 0, 4, 6
 * and 7, giving 11 bytes in total.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios
{
    /// <summary>
    /// OEM Type=218 Calling Interface
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SMBIOS_TABLE_CALLING_INTERFACE
    {
        public SMBIOS_TABLE_HEADER Header;                       //0 - SMBIOS_TABLE_HEADER.  Header.Type = 218. Header.Length = 0x0B 
        public ushort CommandIoAddress;                          //2
        public byte CommandIoCode;                               //4
        public uint SupportedCommands;                           //5
    }
}
