/*
 * Walks a raw buffer of back-to-back SMBIOS tables. For each table it reads the four-byte header,
 * chooses a table class from the type, lets that object's Parse consume the table and return the
 * offset of the next one, and collects the objects keyed by handle. The loop relies on each Parse
 * returning the following table's offset. Any exception ends the walk: it is logged as a warning
 * and the tables parsed so far are returned.
 */
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios;
using System;
using System.Collections.Generic;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables
{
    /// <summary>
    /// This class encapsulates the parsing of the raw SMBIOS table data.
    /// </summary>
    public static class SmbiosTableParser
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SmbiosTableParser));

        /// <summary>
        /// 26 bytes; an inactive table shorter than this is never parsed as a battery.
        /// </summary>
        private const int BATTERY_TABLE_MIN_SIZE = 0x1A;
        private const int BATTERY_INVALID_HANDLE = 0xFFFF;
        private const int BATTERY_BASE_SMB_HANDLE = 0x1600;

        /// <summary>
        /// Parses the raw SMBIOS data into multiple <see cref="SmbiosTable"/> objects, each representing different pieces of data.
        /// </summary>
        /// <param name="rawSmbiosDataBuffer">The raw SMBIOS data.</param>
        /// <returns>Returns a collection of <see cref="SmbiosTable"/> objects.</returns>
        public static Dictionary<int, SmbiosTable> ParseSmbiosTables(byte[] rawSmbiosDataBuffer)
        {
            int offset = 0;
            Dictionary<int, SmbiosTable> smbiosTables = new Dictionary<int, SmbiosTable>();
            try
            {
                // Stops once fewer than two bytes remain, so an empty or one-byte buffer returns
                // an empty dictionary; a null buffer throws here, and the catch turns that into an
                // empty result.
                while (offset < rawSmbiosDataBuffer.Length - 1)
                {
                    SmbiosTable smbiosTable;
                    SMBIOS_TABLE_HEADER header = ByteMapper.BytesToStruct<SMBIOS_TABLE_HEADER>(rawSmbiosDataBuffer, offset);
                    switch (header.Type)
                    {
                        case (byte) SmbiosTableTypeEnum.BiosInformation:
                            smbiosTable = new SmbiosTableBiosInformation();
                            break;
                        case (byte) SmbiosTableTypeEnum.SystemInformation:
                            smbiosTable = new SmbiosTableSystemInformation();
                            break;
                        case (byte) SmbiosTableTypeEnum.EnclosureOrChassisType:
                            smbiosTable = new SmbiosTableSystemEnclosureChassisType();
                            break;
                        case (byte) SmbiosTableTypeEnum.RevisionsAndIds:
                            smbiosTable = new SmbiosTableRevisionsAndIds();
                            break;
                        case (byte)SmbiosTableTypeEnum.OemStrings:
                            smbiosTable = new SmbiosTableOemStrings();
                            break;
                        case (byte)SmbiosTableTypeEnum.PortableBattery:
                            smbiosTable = new SmbiosTablePortableBattery();
                            break;
                        case (byte)SmbiosTableTypeEnum.InactiveTable:
                            // An inactive table counts as a battery when it is long enough and its
                            // handle contains every bit of 0x1600: handle 0x1601 gives 0x1601 &
                            // 0x1600 = 0x1600 and matches, while 0x0600 gives 0x0600 and falls
                            // back to a generic table.
                            if (header.Length >= BATTERY_TABLE_MIN_SIZE && (BATTERY_BASE_SMB_HANDLE == (header.Handle & BATTERY_BASE_SMB_HANDLE)))
                            {
                                smbiosTable = new SmbiosTablePortableBattery();
                            }
                            else
                            {
                                smbiosTable = new SmbiosTable();
                            }
                            break;
                        case (byte)SmbiosTableTypeEnum.MiscellaneousBiosFlags:
                            smbiosTable = new SmbiosTableMiscellaneousBiosFlags();
                            break;
                        case (byte)SmbiosTableTypeEnum.CallingInterface:
                            smbiosTable = new SmbiosTableCallingInterface();
                            break;
                        default:
                            smbiosTable = new SmbiosTable();
                            break;
                    }
                    offset = smbiosTable.Parse(rawSmbiosDataBuffer, offset);
                    // Uses indexer assignment, so a later table with a handle already seen
                    // replaces the earlier one instead of throwing.
                    smbiosTables[smbiosTable.Handle] = smbiosTable;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the partial dictionary is still returned.
                _Logger.Warn(ex.Message);
            }
            return smbiosTables;
        }
    }
}
