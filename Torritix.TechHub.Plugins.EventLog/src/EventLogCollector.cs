/*
 * Collects Windows event-log data for several datatypes and serves each through a collection
 * method. Each method builds a handler seeded with a start time read from a persistent store, runs
 * it through CollectDataHelper, and saves the current time again only when all items were
 * requested. CollectBsodData also pairs each bug-check event with a nearby dump file by write time
 * and merges the dump's details with the event's. OS uptime works differently: a background thread
 * is woken through a shared AutoResetEvent by a timer loop or by resume notifications. It collects
 * data, queues it under a lock and raises a value-changed event, and CollectOsUptimeInfo later
 * drains that queue. OnStart sets up the notifications, the audit-policy query, the timer and the
 * thread; OnStop cancels them, wakes the thread and joins it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32;
using SdkException = Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Plugins.EventLog.Utilities;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;

namespace Torritix.TechHub.Plugins
{
    /// <summary>Implementation of <see cref="IPlugin"/> for Event Log retrieval</summary>
    [DtpPlugin(
        Id,
        Name,
        Description)]
    [PluginRequires(Id = "{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}", Version = "3.1.3.8174")]
    public class EventLogCollector : BaseCollectorPlugin
    {
        /// <summary>
        /// Wait before the timer loop first wakes the background uptime thread.
        /// </summary>
        private static readonly TimeSpan _initialRetrievingDelay = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Timer intervals: 30 s during the first 15 minutes of the loop, 60 minutes after that.
        /// </summary>
        private static readonly TimeSpan _phaseOneRetrievingInterval = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan _phaseTwoRetrievingInterval = TimeSpan.FromMinutes(60);
        private static readonly TimeSpan _phaseOneRetrievingDuration = TimeSpan.FromMinutes(15);
        /// <summary>
        /// The only specific item id that CollectOsUptimeInfo accepts, and the id the background
        /// thread collects and reports under.
        /// </summary>
        private readonly ItemId _defaultOSUptimeItemId = new ItemId("OperatingSystemUptimeInfo_0");
        /// <summary>
        /// Taken from the metadata of a throwaway instance, so it matches the id the uptime
        /// datatype declares; it is sent in the value-changed notification.
        /// </summary>
        private readonly DatatypeId _suspendResumeDatatypeId = ((DatatypeMetadata)new OperatingSystemUptimeInfo().Metadata).DatatypeId;
        /// <summary>
        /// Read by the timer loop and written both by the loop and by the background thread after a
        /// successful retrieval.
        /// </summary>
        private TimeSpan _retrievingInterval = _phaseOneRetrievingInterval;

        /// <summary>
        /// Each Set releases a single WaitOne and then resets, so several Sets before the thread
        /// waits cause only one wake.
        /// </summary>
        private readonly AutoResetEvent _signal = new AutoResetEvent(initialState: false);
        /// <summary>
        /// Batches of uptime items waiting to be returned. The background thread enqueues and
        /// CollectOsUptimeInfo dequeues, both while locked on this queue.
        /// </summary>
        private readonly Queue<List<CollectionDatatypeItem<OperatingSystemUptimeInfo>>> _queuedCollectionData = new Queue<List<CollectionDatatypeItem<OperatingSystemUptimeInfo>>>();
        /// <summary>
        /// One token shared by the timer loop, the auditpol query and the background thread; it is
        /// cancelled only in OnStopOfEventLogSuspendResume.
        /// </summary>
        private readonly CancellationTokenSource _cancallation = new CancellationTokenSource();

        private const int PBT_APMRESUMEAUTOMATIC = 18;
        private const int PBT_APMSUSPEND = 4;
        /// <summary>
        /// Stays null until the auditpol query finishes, and also if that query fails. A false
        /// value makes CollectOsUptimeInfo throw when it has nothing queued.
        /// </summary>
        private bool? _isProcessCreationEnabled;
        /// <summary>
        /// Set at the start of each background pass and used as the time of the value-changed
        /// notification.
        /// </summary>
        private DateTime _collectionProcessStartUtcTime;
        private ISystemNotificationSupport? _sns;
        private IEventListener? _powerModeEventListener;
        private IEventListener? _suspendResumeEventListener;
        /// <summary>
        /// Assigned in OnStartOfEventLogSuspendResume, so OnStop expects OnStart to have run first.
        /// </summary>
        private Thread _retrieveThread = default!;

        private class RegistryCrashDumpFinder : IRegistryCrashDumpFinder
        {
            private const string RegistryPath = @"HKLM\SYSTEM\CurrentControlSet\Control\CrashControl";
            public RegistryCrashDumpFinder() { }

            /// <summary>
            /// Returns the DumpFile value only when the key exists and the value is a string;
            /// otherwise it returns null.
            /// </summary>
            public string? GetCrashDumpPath()
            {
                using RegistryKey? key = RegistryHelper.OpenRegistryKeyFromFullName(RegistryPath);
                if (key != null)
                {
                    var value = key.GetValue("DumpFile");
                    if (value != null)
                    {
                        return value as string;
                    }
                }
                return null;
            }
        }

        private readonly Lazy<IRegistryCrashDumpFinder> _crashDumpFinder = new Lazy<IRegistryCrashDumpFinder>(() => new RegistryCrashDumpFinder());

        private const string Id = "{feba3e40-957a-4852-8d28-03220601e1fe}";
        private const string Name = "EventLog Collector Plugin";
        private const string LogId = "EventLog";
        private const string Description = "Collect the information of Event Logs";
        private readonly IBsodRetriever _bsodRetriever;
        /// <summary>
        /// Largest gap, in milliseconds, allowed between a dump file's last write and the bug-check
        /// time for that file to count as belonging to the crash.
        /// </summary>
        private const double ThirtySecondsInMs = 30000.0;

        private readonly IEventLogGetterCreator _getterCreator;
        private readonly DateTimePersistentStore _dateTimePersistentStore;

        /// <summary>
        /// Appended to the event name to form the store key, e.g. "BsodEvent" becomes
        /// "BsodEventLastCollectingTime".
        /// </summary>
        private const string LastCollectingTimeKeyPostfix = "LastCollectingTime";

        internal const string ErrorMessage = "Failure during the collection of Events from Windows Event Log.";

        /// <summary>
        /// Initializes an instance of <see cref="EventLogCollector"/>.
        /// </summary>
        /// <param name="agent"> <see cref="IAgent"/>.</param>
        public EventLogCollector(IAgent agent) : base(LogId)
        {
            // These helpers take the logger that the base constructor set up from LogId.
            _getterCreator = new EventLogGetterCreator(_log);
            _dateTimePersistentStore = new DateTimePersistentStore(_log, new PersistentStore(_log));
            _bsodRetriever = new BsodRetriever(_log);
        }

        public override void OnStart()
        {
            using var _ = DebugEx.TraceEntryAndExit();
            // The base plugin starts first, then the uptime notifications, timer and thread.
            base.OnStart();
            OnStartOfEventLogSuspendResume();
        }

        public override void OnStop()
        {
            using var _ = DebugEx.TraceEntryAndExit();
            // The base plugin stops first; then the uptime thread is cancelled and joined and the
            // listeners are disposed.
            base.OnStop();
            OnStopOfEventLogSuspendResume();
        }

        private DateTime GetLastCollectingTimeByEvent(string eventName)
        {
            const int DefaultTimeRangeDays = 7;

            // Duration() makes the check work in both directions, so a stored time up to 7 days in
            // the future is also accepted.
            var lastCollectingTime = _dateTimePersistentStore.GetTimeInfo(eventName + LastCollectingTimeKeyPostfix);
            // Example: a stored time 3 days ago is returned as it is; one 10 days ago is replaced
            // by now minus 7 days, so a lookup never reaches further back than a week.
            if ((DateTime.UtcNow - lastCollectingTime).Duration() < TimeSpan.FromDays(DefaultTimeRangeDays))
            {
                _log.Trace($"{nameof(GetLastCollectingTimeByEvent)}: Last collecting time is {lastCollectingTime}");
                return lastCollectingTime;
            }
            else
            {
                _log.Trace($"{nameof(GetLastCollectingTimeByEvent)}: Last collecting time is {lastCollectingTime} which is over {DefaultTimeRangeDays} days from now, return default value {DefaultTimeRangeDays} days instead.");
                //return the defualt time
                return DateTime.UtcNow.AddDays(-DefaultTimeRangeDays);
            }
        }

        private void SetLastCollectingTimeByEvent(string eventName, DateTime collectingTime)
        {
            _dateTimePersistentStore.SetTimeInfo(eventName + LastCollectingTimeKeyPostfix, collectingTime);
        }

        /// <summary>
        /// CollectCrashData a method to retrieve the ApplicationCrash event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<ApplicationCrashEvent>> CollectCrashData(ItemId itemId, CancellationToken cancellationToken)
        {
            // The handler reads events from the stored start time onward. The window moves forward
            // only after a full collection, so lookups for one item keep seeing the same range.
            var result = CollectDataHelper<ApplicationCrashEvent, ApplicationCrashHandler>(new ApplicationCrashHandler(_log, GetLastCollectingTimeByEvent("ApplicationCrashEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("ApplicationCrashEvent", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectHangData a method to retrieve the ApplicationHang event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<ApplicationHangEvent>> CollectHangData(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<ApplicationHangEvent, ApplicationHangHandler>(new ApplicationHangHandler(_log, GetLastCollectingTimeByEvent("ApplicationHangEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("ApplicationHangEvent", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// Collect a method to retrieve the BSOD Event List dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BsodEventList>> CollectBsodEventList(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<BsodEventList, BsodEventListHandler>(new BsodEventListHandler(_log, GetLastCollectingTimeByEvent("BsodEventList")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("BsodEventList", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectDiagnosticPerformanceData a method to retrieve the DiagnosticPerformance event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<DiagnosticPerformanceEvent>> CollectDiagnosticPerformanceData(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<DiagnosticPerformanceEvent, DiagnosticPerformanceHandler>(new DiagnosticPerformanceHandler(_log, GetLastCollectingTimeByEvent("DiagnosticPerformanceEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("DiagnosticPerformanceEvent", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectUnexpectedShutdownData a method to retrieve the UnexpectedShutdown event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<UnexpectedShutdownEvent>> CollectUnexpectedShutdownData(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<UnexpectedShutdownEvent, UnexpectedShutdownHandler>(new UnexpectedShutdownHandler(_log, GetLastCollectingTimeByEvent("UnexpectedShutdownEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("UnexpectedShutdownEvent", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectWifiConnectData a method to retrieve the Wifi Connect event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<WiFiConnectEvent>> CollectWifiConnectData(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<WiFiConnectEvent, WiFiConnectHandler>(new WiFiConnectHandler(_log, GetLastCollectingTimeByEvent("WiFiConnectEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("WiFiConnectEvent", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectWirelessSecurityData a method to retrieve the WirelessSecurity event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<WirelessSecurityEvent>> CollectWirelessSecurityData(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<WirelessSecurityEvent, WirelessSecurityHandler>(new WirelessSecurityHandler(_log, GetLastCollectingTimeByEvent("WirelessSecurityEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("WirelessSecurityEvent", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectOSUptimeData a method to retrieve the OS Uptime event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<OsBootInfo>> CollectOSUptimeData(ItemId itemId, CancellationToken cancellationToken)
        {
            // Unlike most handlers, this one also receives the persistent store itself.
            var result = CollectDataHelper<OsBootInfo, OsBootInfoHandler>(new OsBootInfoHandler(_log, GetLastCollectingTimeByEvent("OsBootInfo"), _dateTimePersistentStore), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("OsBootInfo", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// CollectRestartShutdownData a method to retrieve the OS Restart/Shutdown event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<OsRestartShutdownInfo>> CollectRestartShutdownData(ItemId itemId, CancellationToken cancellationToken)
        {
            // Also receives the persistent store, like the boot-info handler.
            var result = CollectDataHelper<OsRestartShutdownInfo, OsRestartShutdownInfoHandler>(
                new OsRestartShutdownInfoHandler(_log, GetLastCollectingTimeByEvent("OsRestartShutdownInfo"), _dateTimePersistentStore),
                itemId,
                cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("OsRestartShutdownInfo", DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// Method retrieves BSOD event dump.
        /// </summary>
        /// <param name="itemId">The item ID</param>
        /// <param name="cancellationToken">The signal to cancel BSOD dump retrieve.</param>
        /// <returns>
        /// A collection of blue screen of death data.
        /// </returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BsodEvent>> CollectBsodData(ItemId itemId, CancellationToken cancellationToken)
        {
            var collectionResult = new List<CollectionDatatypeItem<BsodEvent>>();

            // Read once per call and stamped onto every event that is enriched from a dump file.
            var kernelModeMemoryDumpSetting = _bsodRetriever.GetKernelModeMemoryDumpSetting();
            // Candidate small dump files. Each matched file is removed, so it pairs with at most
            // one event.
            var smallMemoryDumpFileInfos = _bsodRetriever.GetSmallMemoryDumpFiles();

            // Used below to skip events whose bug-check time is before the collection window.
            var lastCollectingTime = GetLastCollectingTimeByEvent("BsodEvent");
            var bsodData = CollectDataHelper<BsodEvent, BsodHandler>(new BsodHandler(_log, GetLastCollectingTimeByEvent("BsodEvent")), itemId, cancellationToken);
            foreach (var dataItem in bsodData)
            {
                try
                {
                    // A cancellation throws here and is caught by the catch below. Every remaining
                    // item then fails the same way, and the check after the loop returns an empty
                    // list.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Parse BSOD data to get dump file name
                    BsodEvent bsodEvent = BsodEvent.Parser.ParseFrom(dataItem.SerializedBlob);
                    if (bsodEvent == null)
                    {
                        _log.Error($"{nameof(CollectBsodData)}: parsing BSOD event failed");
                        continue;
                    }

                    // Bad Data Check
                    if (string.IsNullOrEmpty(bsodEvent.DumpFilePath))
                    {
                        _log.Error($"{nameof(CollectBsodData)}: BSOD DumpFilePath null or empty");
                        continue;
                    }

                    // The id is built from the bug-check time's diagnostic string with its quotes
                    // trimmed and every "Z" removed, so events with the same bug-check time get
                    // the same id.
                    var bsodItemId = new ItemId("BsodEvent_" + bsodEvent.BugCheckTime.ToDiagnosticString().Trim('"').Replace("Z", ""));

                    // Events before the stored window start are skipped without being added.
                    if (lastCollectingTime.ToTimestamp() > bsodEvent.BugCheckTime)
                    {
                        _log.Error($"{nameof(CollectBsodData)}: " +
                            $"Skip the ItemId [{bsodItemId}] since has been processed before");
                        continue;
                    }

                    DateTime timestamp = bsodEvent.BugCheckTime.ToDateTime().ToUniversalTime();
                    string matchingSmallMemoryDumpFilePath = string.Empty;
                    // Starts at double.MinValue, whose absolute value is huge, so the first file
                    // within the window always wins the first comparison.
                    double matchingTimespanInMs = double.MinValue;

                    if (smallMemoryDumpFileInfos != null)
                    {
                        // Iterate each small memory dump file
                        int matchingSmallMemoryDumpFileInfoIndex = -1;
                        foreach (var smallMemoryDumpFileInfo in smallMemoryDumpFileInfos)
                        {
                            var diff = smallMemoryDumpFileInfo.LastWriteTimeUtc.Subtract(timestamp);
                            var timespanInMs = diff.TotalMilliseconds;
                            // A file qualifies when it was written at or before the bug-check time
                            // and no more than 30 s earlier; the closest one wins. Example: files
                            // written 5 s and 20 s before the crash both qualify and the 5 s one
                            // is kept, while a file written 3 s after it is rejected.
                            if (timespanInMs <= 0
                                && Math.Abs(timespanInMs) <= ThirtySecondsInMs
                                && Math.Abs(timespanInMs) < Math.Abs(matchingTimespanInMs))
                            {
                                matchingSmallMemoryDumpFileInfoIndex = smallMemoryDumpFileInfos.IndexOf(smallMemoryDumpFileInfo);
                                matchingSmallMemoryDumpFilePath = smallMemoryDumpFileInfo.FullName;
                                matchingTimespanInMs = timespanInMs;
                            }
                        }

                        // Remove matched small memory dump file info from the list
                        if (matchingSmallMemoryDumpFileInfoIndex != -1)
                        {
                            // Removal happens after the scan, so the list is not changed while it
                            // is being iterated.
                            smallMemoryDumpFileInfos.RemoveAt(matchingSmallMemoryDumpFileInfoIndex);
                        }
                    }

                    // Check if MEMORY.DMP already has data from another BSOD
                    var memoryDmpFileInfo = new FileInfo(bsodEvent.DumpFilePath);
                    // The file named in the event is judged by the same rule: written no later
                    // than the bug-check time and at most 30 s before it.
                    var timeDiff = memoryDmpFileInfo.Exists
                        ? memoryDmpFileInfo.LastWriteTimeUtc.Subtract(timestamp).TotalMilliseconds
                        : double.MinValue;
                    bool isMemoryDmpForBsodFile = memoryDmpFileInfo.Exists
                        && timeDiff <= 0 && Math.Abs(timeDiff) <= ThirtySecondsInMs;

                    // Not MEMORY.DMP or small memory dump file
                    if (!File.Exists(matchingSmallMemoryDumpFilePath))
                    {
                        // With no usable dump of either kind, the event-log data is returned
                        // without enrichment.
                        if (!memoryDmpFileInfo.Exists)
                        {
                            _log.Error($"{nameof(CollectBsodData)}: " +
                                $"BSOD 'MEMORY.DMP' and 'small memory dump file' not found");
                            collectionResult.Add(new CollectionDatatypeItem<BsodEvent>(bsodEvent, bsodItemId, DateTimeOffset.UtcNow));
                            continue;
                        }
                        else if (!isMemoryDmpForBsodFile)
                        {
                            _log.Error($"{nameof(CollectBsodData)}: " +
                                $"{bsodEvent.DumpFilePath} doesn't belong to this BSOD");
                            collectionResult.Add(new CollectionDatatypeItem<BsodEvent>(bsodEvent, bsodItemId, DateTimeOffset.UtcNow));
                            continue;
                        }
                    }
                    else if (!matchingSmallMemoryDumpFilePath.Equals(bsodEvent.DumpFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!memoryDmpFileInfo.Exists || !isMemoryDmpForBsodFile)
                        {
                            bsodEvent.DumpFilePath = matchingSmallMemoryDumpFilePath;
                        }
                    }

                    // Get BSOD data from the dump file
                    BsodEvent? bsodDumpData = _bsodRetriever.GetBsodDataFromDump(bsodEvent.DumpFilePath, bsodEvent.BugCheckTime);

                    // Checks if dump data is empty
                    // Uses the event ID 1001 for backup data if unable to parse MEMORY.DMP
                    if (bsodDumpData == null)
                    {
                        _log.Error($"{nameof(CollectBsodData)}: {bsodEvent.DumpFilePath} null BSOD dump data");
                        collectionResult.Add(new CollectionDatatypeItem<BsodEvent>(bsodEvent, bsodItemId, DateTimeOffset.UtcNow));
                        continue;
                    }

                    // Severity always comes from the event, whatever the dump reports.
                    bsodDumpData.Severity = bsodEvent.Severity;

                    // Since the dump file has more accurate data, check each property if dump data is comprise
                    bsodDumpData.OriginalRecordId ??= bsodEvent.OriginalRecordId;
                    bsodDumpData.BugCheckCode ??= bsodEvent.BugCheckCode;
                    bsodDumpData.BugCheckDescription ??= bsodEvent.BugCheckDescription;
                    bsodDumpData.BugCheckParam1 ??= bsodEvent.BugCheckParam1;
                    bsodDumpData.BugCheckParam2 ??= bsodEvent.BugCheckParam2;
                    bsodDumpData.BugCheckParam3 ??= bsodEvent.BugCheckParam3;
                    bsodDumpData.BugCheckParam4 ??= bsodEvent.BugCheckParam4;
                    bsodDumpData.BugCheckReportID ??= bsodEvent.BugCheckReportID;
                    bsodDumpData.BugCheckString ??= bsodEvent.BugCheckString;
                    bsodDumpData.KernelModeCrashDumpSetting = kernelModeMemoryDumpSetting;

                    collectionResult.Add(new CollectionDatatypeItem<BsodEvent>(bsodDumpData, bsodItemId, DateTimeOffset.UtcNow));
                }
                catch (Exception ex)
                {
                    _log.Error($"{nameof(CollectBsodData)} Unable to get BSOD data from BugCheck event log or Kernel-Mode Memory Dump file")
                        .Debug(ex);
                }
            }

            //quit the current collection task if cancellation signal is sent
            if (cancellationToken.IsCancellationRequested)
            {
                _log.Error($"{nameof(CollectBsodData)}: The current collection task has been canceled");
                return new List<CollectionDatatypeItem<BsodEvent>>();
            }

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("BsodEvent", DateTime.UtcNow);
            }
            return collectionResult;

        }

        /// <summary>
        /// CollectWERBsodEvent a method to retrieve the WER BSOD event dump.
        /// </summary>
        /// <param name="itemId">Specific item or all items.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [CollectionMethod]
        private List<CollectionDatatypeItem<WERBsodEvent>> CollectWERBsodEvent(ItemId itemId, CancellationToken cancellationToken)
        {
            var result = CollectDataHelper<WERBsodEvent, WERBsodEventHandler>(new WERBsodEventHandler(_log, GetLastCollectingTimeByEvent("WERBsodEvent")), itemId, cancellationToken);

            //save the current time in the persistent store for events collecting
            if (itemId.IsAll)
            {
                SetLastCollectingTimeByEvent("WERBsodEvent", DateTime.UtcNow);
            }
            return result;
        }


        /// <summary>
        /// Opens a getter, runs the handler and converts each key/value pair into a collection
        /// item: the key is the item id, the value's first element is the data and its second is
        /// passed as the item's time. The getter is disposed when the method returns.
        /// </summary>
        private List<CollectionDatatypeItem<T>> CollectDataHelper<T, H>(H handler, ItemId itemId, CancellationToken cancellationToken)
            where T : class, Google.Protobuf.IMessage<T>, Torritix.TechHub.Sdk.Metadata.IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
            where H : EventLogHandler<T>
        {
            using var eventLogGetter = _getterCreator.Create();
            var result = eventLogGetter.GetEventLog<T>(handler);
            // A null result from the getter becomes an empty list.
            if (result is null)
            {
                return new List<CollectionDatatypeItem<T>>();
            }

            if (itemId.IsAll)
            {
                return result.Select(e => new CollectionDatatypeItem<T>(e.Value.Item1, e.Key, e.Value.Item2)).ToList();
            }
            else
            {
                // A specific request must match exactly one entry. Zero or several matches throw
                // ArgumentOutOfRangeException, and this applies to the background uptime thread as
                // well, which always asks for a specific id.
                var list = result.Where(e => e.Key == itemId).Select(e => new CollectionDatatypeItem<T>(e.Value.Item1, e.Key, e.Value.Item2)).ToList();
                if (list.Count != 1)
                {
                    throw new ArgumentOutOfRangeException($"got no or more than 1 specific data by item ID: {itemId}");
                }
                return list;
            }
        }

        #region Suspend Resume Profiling

        private void UpdateCollectionProcessStartTime(DateTime now = default)
        {
#pragma warning disable S2365 // Properties should not make collection or array copies
            // The default DateTime value means "use the current UTC time".
            _collectionProcessStartUtcTime = now == default ? DateTime.UtcNow : now;
#pragma warning restore S2365 // Properties should not make collection or array copies
        }
        private DateTime CollectionProcessStartTime
        {
#pragma warning disable S2365 // Properties should not make collection or array copies
            get
            {
                return _collectionProcessStartUtcTime;
            }
#pragma warning restore S2365 // Properties should not make collection or array copies
        }

        private void OnSuspendResumeNotification(SuspendResumeNotificationEvent e)
        {
            // A resume wakes the background thread so uptime is read right after the machine
            // wakes.
            if (e.Type == SuspendResumeNotificationEvent.SuspendResumeType.Resume)
            {
                _signal.Set();
            }
        }

        private void OnPowerModeChanged(PowerModeChangedEvent e)
        {
            // A power-mode resume wakes the thread the same way, so one resume can arrive through
            // both listeners.
            if (e.Mode == PowerModeChangedEvent.PowerMode.Resume)
            {
                _signal.Set();
            }
        }

        private void InitializeSuspendResume()
        {
            using var _ = DebugEx.TraceEntryAndExit();
            try
            {
                // A missing notification plugin throws here and is caught below. The thread is
                // then woken only by the timer loop.
                _sns = _agent.PluginManager.FindPlugin<ISystemNotificationSupport>() ?? throw new SdkException.PluginNotReadyException("plugin of ISystemNotificationSupport is not found");
                _powerModeEventListener = _sns.GetEventListener<PowerModeChangedEvent>(OnPowerModeChanged);
                _powerModeEventListener.RunAsync();

                _suspendResumeEventListener = _sns.GetEventListener<SuspendResumeNotificationEvent>(OnSuspendResumeNotification);
                // Set before RunAsync so the listener starts with the 20-second delay.
                _suspendResumeEventListener.SetDelayInterval(TimeSpan.FromSeconds(20));
                _suspendResumeEventListener.RunAsync();
            }
            catch (Exception ex)
            {
                _log.Error("failed to subscribe the power mode change event").Debug(ex);
            }
        }

        private async Task PeriodicRetrievingTriggerAsync()
        {
            try
            {
                // Task.Delay throws TaskCanceledException when the token is cancelled; that is
                // caught below and ends the loop quietly.
                await Task.Delay(_initialRetrievingDelay, _cancallation.Token);
                DateTime start = DateTime.Now;

                while (!_cancallation.Token.IsCancellationRequested)
                {
                    // The signal is set before the interval is chosen, so the first wake comes as
                    // soon as the initial delay ends.
                    _signal.Set();

                    // this trigger uses 2 phases to poll the OS uptime:
                    // - the first phase lasts for 15 mins with the interval 30secs
                    // - after the first phsase, the interval will be changed to 60mins
                    if (DateTime.Now - start >= _phaseOneRetrievingDuration)
                    {
                        _retrievingInterval = _phaseTwoRetrievingInterval;
                    }

                    await Task.Delay(_retrievingInterval, _cancallation.Token);
                }
            }
            catch (TaskCanceledException)
            {
                _log.Debug($"task {nameof(PeriodicRetrievingTriggerAsync)} is cancelled");
            }
            catch (Exception ex)
            {
                _log.Error($"unexpected error in {nameof(PeriodicRetrievingTriggerAsync)}").Debug(ex);
            }
        }

        /// <summary>
        /// The audit query and the timer loop run unawaited, so _isProcessCreationEnabled may still
        /// be null when the first collection runs.
        /// </summary>
        private void OnStartOfEventLogSuspendResume()
        {
            // prepare to receive notifications
            InitializeSuspendResume();

            // update audit state first
            _ = UpdateProcessCreationAuditStateAsync();

            // then start polling the uptime periodically.
            _ = PeriodicRetrievingTriggerAsync();

            // start the thread to collect data when it's signaled
            _retrieveThread = new Thread(RetrieveOsUptimeInfoInBackground)
            {
                IsBackground = true,
                Name = "OsUpTimePollingThread"
            };

            // The background thread does not keep the process alive on its own, and Join in OnStop
            // waits for it to finish.
            _retrieveThread.Start();
        }

        private void OnStopOfEventLogSuspendResume()
        {
            using var _ = DebugEx.TraceEntryAndExit();

            // Cancel first, then Set, so the thread waiting in WaitOne wakes, sees the
            // cancellation and returns. Without the Set, Join would wait forever.
            _cancallation.Cancel();
            _signal.Set();

            _retrieveThread.Join();

            // Each listener is disposed in its own try, so a failure disposing one still lets the
            // other be disposed.
            try { _powerModeEventListener?.Dispose(); }
            catch (Exception ex) { _log.Error("failed to unsubscribe power mode change event").Debug(ex); }
            try { _suspendResumeEventListener?.Dispose(); }
            catch (Exception ex) { _log.Error("failed to unsubscribe suspend resume event").Debug(ex); }
        }

        /// <summary>
        /// Identifies whether the "Process Creation" audit policy is enabled by querying auditpol.exe.
        /// </summary>
        /// <returns>Task that can be awaited.</returns>
        private async Task UpdateProcessCreationAuditStateAsync()
        {
            try
            {
                var runner = new ProcessRunner(Environment.SystemDirectory);
                CancellationToken token = _cancallation.Token;
                var output = new StringBuilder();
                // Standard output lines are appended with no separators, so only the end of the
                // combined text is checked.
                var p = await runner.RunProcess("auditpol.exe", "/get /subcategory:\"Process Creation\"", (object e, DataReceivedEventArgs outLine) => output.Append(outLine.Data), default!, token);
                // A null process means auditpol did not start, and the state stays null.
                if (p == null)
                {
                    _log.Error("The ProcessRunner failed to start.");
                    return;
                }

                // If the plugin stops while auditpol is running, the registered callback kills the
                // process so the wait below can finish. The registration is removed once the block
                // ends.
                using (token.Register(() =>
                {
                    _log.Debug("Stopping auditpol.exe");
                    p.Kill().GetAwaiter().GetResult();
                }))
                {
                    await p.WaitForExitAsync(default);

                    // The setting is read from the end of the output:
                    // "Success" or "Success and Failure" means enabled.
                    string str = output.ToString().TrimEnd();
                    // Example: output ending in "Success and Failure" or "Success" gives true,
                    // while "No Auditing" or "Failure" alone gives false.
                    _isProcessCreationEnabled = str.EndsWith("Success and Failure") || str.EndsWith("Success");
                }
            }
            catch (Exception ex)
            {
                _log.Error("Driver instability update failed to query \"auditpol.exe\" for the \"Process Creation\" subcategory.").Debug(ex);
            }
        }
        [CollectionMethod]
        private List<CollectionDatatypeItem<OperatingSystemUptimeInfo>> CollectOsUptimeInfo(ItemId itemId, CancellationToken cancellationToken)
        {
            // Requests for all items, or for the default id, pass this check; any other specific
            // id is rejected.
            if (itemId.IsSpecific && itemId != _defaultOSUptimeItemId)
            {
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");
            }

            // The same lock the background thread uses when it enqueues, so a batch is never added
            // halfway through the drain.
            lock (_queuedCollectionData)
            {
                var result = new List<CollectionDatatypeItem<OperatingSystemUptimeInfo>>();
                // With nothing queued, the method throws only when the audit policy is known to be
                // off. An unknown (null) or enabled state returns an empty list.
                if (!_queuedCollectionData.Any())
                {
                    if (_isProcessCreationEnabled == false)
                    {
                        throw new SdkException.DtpException("audit policy of 'Process Creation' is disabled");
                    }
                    return new List<CollectionDatatypeItem<OperatingSystemUptimeInfo>>();
                }

                // Every queued batch is drained, so each batch is returned once and then
                // discarded.
                while (_queuedCollectionData.Any())
                {
                    var items = _queuedCollectionData.Dequeue();
                    result.AddRange(items);
                }

                return result;
            }
        }

        private void RetrieveOsUptimeInfoInBackground()
        {
            // A single handler is reused for every pass; only its start time is reset each time.
            var handler = new OSUptimeInfoHandler(_log, _dateTimePersistentStore, _signal, _cancallation.Token);
            CancellationToken token = _cancallation.Token;
            while (!token.IsCancellationRequested)
            {
                // Blocks until the timer, a resume listener or OnStop sets the signal.
                _signal.WaitOne();  //block & waiting the trigger

                // The check is repeated after waking because OnStop sets the signal only to
                // release this wait.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                UpdateCollectionProcessStartTime();
                // Each pass starts from the stored uptime time, limited to the last 7 days by
                // GetLastCollectingTimeByEvent.
                handler._collectedFromTime = GetLastCollectingTimeByEvent("OperatingSystemUptimeInfo");

                try
                {
                    // A specific item id is passed, so the helper throws unless exactly one entry
                    // comes back with that id.
                    var items = CollectDataHelper<OperatingSystemUptimeInfo, OSUptimeInfoHandler>(handler, _defaultOSUptimeItemId, token);
                    // Saved only after a successful collection; a failed pass leaves the window
                    // where it was so the next wake reads it again.
                    SetLastCollectingTimeByEvent("OperatingSystemUptimeInfo", DateTime.UtcNow);
                    _retrievingInterval = _phaseTwoRetrievingInterval;
                    lock (_queuedCollectionData)
                    {
                        _queuedCollectionData.Enqueue(items);
                    }

                    // Tells the framework that new uptime data is queued, using the time the pass
                    // started.
                    OnDatatypeValueChanged(new DatatypeValueChangedArg(CollectionProcessStartTime, _suspendResumeDatatypeId, _defaultOSUptimeItemId));
                }
                catch (Exception)
                {
                    // Ignore exception to prevent crash
                }
            }
        }
        #endregion
    }
}
