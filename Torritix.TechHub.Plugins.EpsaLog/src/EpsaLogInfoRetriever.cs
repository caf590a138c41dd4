/*
 * Parses the raw SEEPROM bytes into EpsaLog records. GetAllEpsaLogInfo reads the header's 15-bit
 * log size and walks variable-length records from offset 4, each starting with its own length
 * byte. CreateEpsaLog decodes one record's fixed 15-byte header and its NUL-separated string
 * table, and DecodeTimestamp unpacks the packed date. A failure inside a record is logged and that
 * record is dropped without stopping the walk.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Holds one parsed record plus the instance id and collection time the plugin uses to build a
    /// collection item.
    /// </summary>
    public class EpsaLogInfoEx
    {
        public string InstanceId { get; init; }
        public DateTimeOffset CollectionTime { get; init; }
        public EpsaLog Info { get; init; }
    }

    public class EpsaLogInfoRetriever : DebugExProperty, IEpsaLogInfoRetriever
    {
        private readonly IDtpLog _log;
        private readonly IEpsaLogDataRetriever _epsaLogData;

        /// <summary>
        /// Record layout relative to its start: byte 0 is the length, byte 1 the flags, bytes 2-5
        /// the packed timestamp, 6-7 the diagnostic version and 8-11 the error code. Strings follow
        /// the 15-byte header.
        /// </summary>
        private const int SizeOfHeader         = 4;
        private const int SizeOfDiagRecordHeader = 15;
        private const int OffsetOfFlags            = 1;
        private const int OffsetOfTimestamp        = 2;
        private const int OffsetOfDiagnosticVersion= 6;
        private const int OffsetOfErrorCode        = 8;

        public EpsaLogInfoRetriever(IDtpLog log, ICommonPlatformServices cps) : base(log)
        {
            _log = log;
            // Creates its own data retriever, so the SEEPROM reader is bound to the platform
            // services passed here.
            _epsaLogData = new EpsaLogDataRetriever(log, cps);
        }

        public List<EpsaLogInfoEx> GetAllEpsaLogInfo()
        {
            // Collect Epsa
            byte[] readBytes = _epsaLogData.ReadAllSEepromPages();
            if (readBytes == null || readBytes.Length == 0)
            {
                return null;
            }

            List<EpsaLogInfoEx> epsaLogInfoList = new List<EpsaLogInfoEx>();
            int currPosition = 0;
            // Applies the same 15-bit size mask the data retriever uses. The header was already
            // validated there.
            int postCompleteLogSize = BitConverter.ToUInt16(readBytes, currPosition) & 0x7FFF;
            currPosition += SizeOfHeader;
            int i = 0;
            // Example: log size 32 with records of length 20 and 8 visits offsets 4 and 24, then
            // stops at 32. The bound applies only to where a record starts, not where it ends.
            while (currPosition < postCompleteLogSize)
            {
                // A record length of zero would never advance the position, so it ends the walk.
                byte diagRecordSize = readBytes[currPosition];
                if (diagRecordSize == 0)
                {
                    break;
                }
                EpsaLog epsaLog = CreateEpsaLog(readBytes, currPosition);
                if (epsaLog != null)
                {
                    // i advances only for records that parsed, so ids stay consecutive even when a
                    // record is dropped. Each record gets its own UtcNow.
                    epsaLogInfoList.Add(new EpsaLogInfoEx
                    {
                        InstanceId = $"ePSALog_{i++}",
                        CollectionTime = DateTimeOffset.UtcNow,
                        Info = epsaLog
                    });
                }
                // A dropped record is still skipped by its length byte.
                currPosition += diagRecordSize;
            }

            return epsaLogInfoList;
        }

        private EpsaLog CreateEpsaLog(byte[] readBytes, int recordPosition)
        {
            try
            {
                var diagRecordSize = readBytes[recordPosition];
                var srcPosition = recordPosition + OffsetOfTimestamp;
                uint timestamp = BitConverter.ToUInt32(readBytes, srcPosition);

                _log.Trace(EpsaLogCollectorPlugin.ErrorMessage)
                    .Trace($"diagRecSize: {diagRecordSize}, \n {nameof(timestamp)}: {DecodeTimestamp(timestamp)},\n Flag: {readBytes[recordPosition + OffsetOfFlags]}");

                // Only bit 0 of the flags byte is used, as the pass/fail result.
                var epsaLog = new EpsaLog
                {
                    TestPass = (readBytes[recordPosition + OffsetOfFlags] & 0x01) == 0x01,
                    Timestamp = Timestamp.FromDateTime(DecodeTimestamp(timestamp)),
                };


                srcPosition = recordPosition + OffsetOfErrorCode;
                epsaLog.ErrorCode = BitConverter.ToUInt32(readBytes, srcPosition);

                srcPosition = recordPosition + OffsetOfDiagnosticVersion;
                epsaLog.DiagnosticVersion = BitConverter.ToUInt16(readBytes, srcPosition);

                srcPosition = recordPosition + SizeOfDiagRecordHeader;
                // A record length below 15 makes the count negative, so GetString throws and the
                // catch drops the record.
                string stringTable = Encoding.ASCII.GetString(readBytes, srcPosition, diagRecordSize - SizeOfDiagRecordHeader);
                _log.Trace(EpsaLogCollectorPlugin.ErrorMessage)
                    .Trace($"Readstringssize: {diagRecordSize - SizeOfDiagRecordHeader}, \n {nameof(stringTable)}: {stringTable}");
                if (!string.IsNullOrEmpty(stringTable))
                {
                    // Empty entries from consecutive NULs or padding are removed before each entry
                    // is classified.
                    string[] parseresult = stringTable.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries); //delimeter '\0' (i.e. NULL)
                    
                    foreach (string enItem in parseresult)
                    {
                        // Entries starting with '~' set ValidationCode without the tilde, '#'
                        // entries are ignored, and anything else becomes Description. A later
                        // entry overwrites an earlier one of the same kind.
                        if (enItem.StartsWith("~"))
                        {
                            epsaLog.ValidationCode = enItem[1..];
                        }
                        else if (enItem.StartsWith("#"))
                        {
                            continue;
                        }
                        else
                        {
                            epsaLog.Description = enItem;
                        }
                    }
                }

                return epsaLog;
            }
            catch (Exception ex)
            {
                _log.Error(EpsaLogCollectorPlugin.ErrorMessage).Debug(ex);
                return null;
            }

        }

        /// <summary>
        /// From high to low bits: a 6-bit year offset from 2000, a 4-bit month, 5-bit day, 5-bit
        /// hour, 6-bit minute and 6-bit second. The fields are read as local time and converted to
        /// UTC.
        /// </summary>
        private DateTime DecodeTimestamp(uint timeStamp)
        {
            int year = 0;
            int month = 0;
            int day = 0;
            int hour = 0;
            int minute = 0;
            int second = 0;
            DateTime dt;

            try
            {
                year = (int)((timeStamp >> 26) & 0x3F) + 2000;
                month = (int)((timeStamp >> 22) & 0x0F);
                day = (int)((timeStamp >> 17) & 0x1F);
                hour = (int)((timeStamp >> 12) & 0x1F);
                minute = (int)((timeStamp >> 6) & 0x3F);
                second = (int)((timeStamp >> 0) & 0x3F);
                _log.Trace($"{nameof(year)}: {year}, {nameof(month)}: {month}, {nameof(day)}: {day}, {nameof(hour)}: {hour}, {nameof(minute)}: {minute}, {nameof(second)}: {second}");

                // Out-of-range fields, such as a month of 0 or 13 or a minute of 60, make this
                // constructor throw, and the fixed UTC fallback in the catch is returned instead.
                dt = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
                dt = dt.ToUniversalTime();
            }
            catch (Exception ex)
            {
                _log.Error(EpsaLogCollectorPlugin.ErrorMessage).Debug(ex);
                dt = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Utc);
            }

            return dt;
        }
    }
}
