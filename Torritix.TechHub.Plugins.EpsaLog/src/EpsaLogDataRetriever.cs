/*
 * Reads the reserved SEEPROM block page by page through the platform services and returns it as
 * one byte array, checking the log header in the first page. Invalid geometry or an invalid header
 * is logged and reported as null rather than thrown.
 */
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System;

namespace Torritix.TechHub.Plugins
{
    public class EpsaLogDataRetriever : DebugExProperty, IEpsaLogDataRetriever
    {
        private readonly ICommonPlatformServices _cps;
        private readonly IDtpLog _log;

        /// <summary>
        /// The header word must have its top bit set to be accepted. Its low 15 bits give the total
        /// log size in bytes, counted from offset 0 and so including the 4-byte header.
        /// </summary>
        private const int CompatibilityBitMask = 0x8000;
        private const int SizeInfoMask         = 0x7FFF;
        private const int SizeOfHeader         = 4;

        public EpsaLogDataRetriever(IDtpLog log, ICommonPlatformServices cps) : base(log)
        {
            _log = log;

            if (cps == null)
            {
                _log.Error(EpsaLogCollectorPlugin.ErrorMessage).Debug("EpsaLogDataRetriever: Can not reach CommonPlatformServices.");
                return;
            }

            _cps = cps;
        }

        public byte[] ReadAllSEepromPages()
        {
            ushort blockSize = _cps.SEepromInstance.GetSEepromReservedBlockSize();
            ushort pageSize = _cps.SEepromInstance.GetSEepromPageSize();

            // A block size of ushort.MaxValue is treated as invalid. A page size of zero would
            // also make the division below fail.
            if (blockSize == ushort.MaxValue || pageSize <= 0 || pageSize > blockSize)
            {
                _log.Error(EpsaLogCollectorPlugin.ErrorMessage).Debug($"The {nameof(blockSize)}: {blockSize} or {nameof(pageSize)}: {pageSize} is invalid");
                return null;
            }

            // For example, blockSize 1024 with pageSize 32 gives 32 pages. If the sizes don't
            // divide evenly (1000 / 64 gives 15 pages), the trailing bytes of readBytes stay zero.
            int pageCount = blockSize / pageSize;
            _log.Trace($"Num of Page: {pageCount} \n " +
                        $"BlockSize: {blockSize} \n PageSize: {pageSize}");

            // Reads entire sepprom and returns a byte array
            byte[] readBytes = new byte[blockSize];
            for (ushort currPageNumber = 0; currPageNumber < pageCount; currPageNumber++)
            {
                byte[] pagebytes = _cps.SEepromInstance.ReadSEepromPage(currPageNumber);
                pagebytes.CopyTo(readBytes, currPageNumber * pageSize);

                // The header is checked as soon as page 0 is in place, so a bad log stops before
                // the remaining pages are read.
                if (currPageNumber == 0)
                {
                    // The two header bytes are read in the machine's byte order. For example,
                    // 0x8020 passes the bit check and gives a log size of 32.
                    ushort logSize = BitConverter.ToUInt16(readBytes, 0);
                    if ((logSize & CompatibilityBitMask) != CompatibilityBitMask)
                    {
                        _log.Error(EpsaLogCollectorPlugin.ErrorMessage).Debug($"Compatibility check failed. Log Size is {logSize:X4} ");
                        return null;
                    }

                    logSize = (ushort)(logSize & SizeInfoMask);
                    if (logSize > blockSize || logSize < SizeOfHeader)
                    {
                        _log.Error(EpsaLogCollectorPlugin.ErrorMessage).Debug($"The log size {logSize} is invalid ");
                        return null;
                    }
                }
            }
            return readBytes;
        }
    }
}
