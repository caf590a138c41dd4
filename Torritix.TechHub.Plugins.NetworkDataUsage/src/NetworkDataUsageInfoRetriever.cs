/*
 * Tallies network bytes sent and received per process and per local adapter from ETW network trace
 * events, and hands them out as per-adapter, per-application snapshots. The constructor maps each
 * non-loopback unicast address of each interface to its adapter. Activate registers
 * OnProcessNetworkDataEvent with the notification support and starts a background loop; the
 * handler only enqueues events and wakes the loop. The loop drains the queue into
 * ProcessNetworkDataEvent, which ties each event to an adapter by address, caches the process's
 * module details once per PID, and adds the bytes to a counter per process and adapter.
 * GetAllNetworkDataUsage builds the snapshot under the same lock and then clears the counters,
 * module cache and error set, so each call reports traffic since the previous call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.ETW.Events;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using DotNext.Threading;
using PInvoke;

namespace Torritix.TechHub.Plugins
{
    public class NetworkDataUsageInfoRetriever : DebugExProperty, INetworkDataUsageInfoRetriever
    {
        private readonly IDtpLog _log;
        private readonly ISystemNotificationSupport _sns;
        /// <summary>
        /// Module details cached by process ID, so a process is queried once per PID between
        /// snapshots; filled in ProcessNetworkDataEvent and cleared with each snapshot.
        /// </summary>
        private readonly Dictionary<int, ModuleData> _moduleDataList = new();
        /// <summary>
        /// Byte totals per (process ID, adapter). AdapterInfo is a record, so the key compares
        /// adapters by Name and Description, and an adapter's IPv4 and IPv6 addresses share one
        /// counter per process.
        /// </summary>
        private readonly Dictionary<(int, AdapterInfo), NetworkCounterData> _networkCounterDataList = new();
        /// <summary>
        /// Local unicast address to owning adapter. Loopback addresses are left out, so loopback
        /// traffic finds no match and is not counted.
        /// </summary>
        private readonly Dictionary<IPAddress, AdapterInfo> _adapterIpToInfo = new();

        /// <summary>
        /// Guards the three dictionaries above; the event queue and the error set each use their
        /// own lock.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Volatile because the background loop reads it on another thread to decide whether to
        /// keep running.
        /// </summary>
        private volatile bool _activated;
        private Task? _eventProcessor;

        // ETW data processing
        private readonly AsyncAutoResetEvent _waitQueueSync = new(false);
        /// <summary>
        /// Filled by OnProcessNetworkDataEvent and drained by the loop; every access locks on the
        /// queue itself.
        /// </summary>
        private readonly Queue<NetworkTraceEvent> _eventQueue = new();
        /// <summary>
        /// Replaced on each Activate; Deactivate cancels it so the loop exits after its next
        /// wake-up.
        /// </summary>
        private CancellationTokenSource _cts = new();

        // Reset in 'GetAllNetworkDataUsage'
        private readonly HashSet<(string, int)> _knownErrorOccurrences = new();

        /// <summary>
        /// The adapter map is built here and RefreshAdapterList is not called elsewhere in this
        /// class, so addresses that appear on the machine later are not matched.
        /// </summary>
        public NetworkDataUsageInfoRetriever(IDtpLog log, ISystemNotificationSupport sns)
            : base(log)
        {
            _log = log;
            _sns = sns;
            RefreshAdapterList();
        }

        /// <summary>
        /// Does nothing when already active. If the notification support is missing, the thrown
        /// exception is caught and logged and the instance stays inactive.
        /// </summary>
        public void Activate()
        {
            if (_activated)
                return;

            try
            {
                if (_sns == null)
                {
                    throw new Exception("System Notification Support is N/A");
                }

                // Registration comes before setting _activated, so if it throws, the flag stays
                // false and the loop is never started.
                _sns.RegisterEvent<NetworkTraceEvent>(OnProcessNetworkDataEvent);
                _log.Debug("NetworkDataUsageInfoRetriever: event handler is added to ETW session");
                _activated = true;
                _cts = new CancellationTokenSource();

                // Consumer loop on a long-running task: it waits only when the queue looks empty,
                // then takes the whole queue as one batch.
                _eventProcessor = Task.Factory.StartNew(
                    async () =>
                    {
                        List<NetworkTraceEvent>? data = null;
                        int count;
                        while (_activated)
                        {
                            lock (_eventQueue)
                            {
                                // An event queued after this read still leaves the auto-reset
                                // event set, so the wait below returns at once instead of missing
                                // it.
                                count = _eventQueue.Count;
                            }

                            // When no data to process, wait on the signal from the producer side
                            if (count == 0)
                                await _waitQueueSync.WaitAsync().ConfigureAwait(false);

                            // break out if cancellation is requested
                            if (_cts.IsCancellationRequested)
                                break;

                            // The queue is copied and cleared in one lock so producers block only
                            // briefly; the processing runs outside the lock.
                            lock (_eventQueue)
                            {
                                data = _eventQueue.Where(x => x != null).ToList();
                                _eventQueue.Clear();
                            }

                            if (data?.Any() ?? false)
                            {
                                foreach (var d in data)
                                {
                                    // A failing event is logged and skipped so the rest of the
                                    // batch is still counted.
                                    try
                                    {
                                        ProcessNetworkDataEvent(d);
                                    }
                                    catch (Exception ex)
                                    {
                                        _log.Error(ex, $"While processing {d}");
                                    }
                                }
                            }
                        }
                    },
                    TaskCreationOptions.LongRunning
                );
            }
            catch (Exception ex)
            {
                _log.Error("NetworkCollector: failed to register NetworkTraceEvent")
                    .Debug(ex);
            }
        }

        /// <summary>
        /// Does nothing when inactive. The handler is removed first so no new events are queued,
        /// then the token is cancelled and the event set so a loop parked in WaitAsync wakes, sees
        /// the cancellation and exits; events still queued are not processed.
        /// </summary>
        public void Deactivate()
        {
            if (_activated == false)
                return;

            try
            {
                if (_sns == null)
                {
                    throw new Exception("System Notification Support is N/A");
                }

                _sns.DeregisterEvent<NetworkTraceEvent>(OnProcessNetworkDataEvent);
                _log.Debug("NetworkDataUsageInfoRetriever: event handler is removed from ETW session");
                _activated = false;

                _cts.Cancel();

                // wake up the processing loop so that it sees the cancellation
                _waitQueueSync.Set();
            }
            catch (Exception ex)
            {
                _log.Error("NetworkDataUsageInfoRetriever: failed to deregister NetworkTraceEvent")
                    .Debug(ex);
            }
        }

        /// <summary>
        /// Producer side, called by the notification support: its work is one enqueue and one
        /// signal, and the counting runs on the loop's thread.
        /// </summary>
        internal void OnProcessNetworkDataEvent(NetworkTraceEvent etwData)
        {
            if (etwData == null)
            {
                _log.Error("OnProcessNetworkDataEvent: NetworkTraceEvent is null");
                return;
            }

            lock (_eventQueue)
            {
                _eventQueue.Enqueue(etwData);
            }

            _waitQueueSync.Set();
        }

        /// <summary>
        /// Adds one event's byte counts to the counter for its process and adapter.
        /// </summary>
        internal void ProcessNetworkDataEvent(NetworkTraceEvent etwData)
        {
            if (etwData == null)
            {
                _log.Error("ProcessNetworkDataEvent: NetworkTraceEvent is null");
                return;
            }

            // ignore events with negative byte counts
            if (etwData.ReceivedTotalInBytes < 0 || etwData.SentTotalInBytes < 0)
                return;

            // it again has failed before, skip to try parse and avoid exception
            lock (_knownErrorOccurrences)
            {
                // Processes whose module lookup failed are skipped until the next snapshot clears
                // the set, so a failing lookup is not retried for every event.
                if (_knownErrorOccurrences.Contains((etwData.ProcessName, etwData.ProcessId)))
                    return;
            }

            try
            {
                // The module lookup runs inside this lock, so snapshots and other events wait
                // while a new process is queried.
                lock (_lock)
                {
                    // The source address wins over the destination: an outgoing packet matches on
                    // its local source, an incoming one on its local destination. Traffic where
                    // neither end is a mapped local address is ignored.
                    var ip = _adapterIpToInfo.ContainsKey(etwData.SourceAddress)
                        ? etwData.SourceAddress
                        : _adapterIpToInfo.ContainsKey(etwData.DestinationAddress)
                            ? etwData.DestinationAddress
                            : null
                        ;

                    if (ip == null)
                        return;

                    // If GetModuleData throws, the catch below records the process so its later
                    // events are skipped, and this event's bytes are dropped.
                    if (!_moduleDataList.ContainsKey(etwData.ProcessId))
                        _moduleDataList[etwData.ProcessId] = GetModuleData(etwData.ProcessName, etwData.ProcessId);

                    var key = (etwData.ProcessId, _adapterIpToInfo[ip]);
                    // A new counter is made on the first event for this process and adapter, and
                    // is stored only at the end, after the bytes are added.
                    var counterData = _networkCounterDataList.TryGetValue(key, out var it) ? it : new NetworkCounterData();
                    // The first module path stored for a key is kept.
                    counterData.ModulePath = string.IsNullOrEmpty(counterData.ModulePath)
                        ? _moduleDataList[etwData.ProcessId].ModulePath
                        : counterData.ModulePath;

                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Negative counts were rejected above, so these casts to ulong cannot
                        // wrap.
                        counterData.IPv4ReceivedTotalInBytes += (ulong)etwData.ReceivedTotalInBytes;
                        counterData.IPv4SentTotalInBytes += (ulong)etwData.SentTotalInBytes;
                    }
                    else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        counterData.IPv6ReceivedTotalInBytes += (ulong)etwData.ReceivedTotalInBytes;
                        counterData.IPv6SentTotalInBytes += (ulong)etwData.SentTotalInBytes;
                    }
                    else
                    {
                        // Neither IPv4 nor IPv6: no counter is stored, though the module data
                        // cached above stays.
                        _log.Trace($"{nameof(OnProcessNetworkDataEvent)}: The IP {ip} is {ip.AddressFamily} of family");
                        return;
                    }

                    _networkCounterDataList[key] = counterData;
                }
            }
            catch (Exception ex)
            {
                lock (_knownErrorOccurrences)
                {
                    if (!_knownErrorOccurrences.Contains((etwData.ProcessName, etwData.ProcessId)))
                    {
                        _knownErrorOccurrences.Add((etwData.ProcessName, etwData.ProcessId));
                    }
                }

                _log.Trace("Failed to trace counter data")
                    .Debug(ex.Message);
            }
        }

        // Unmanaged module info reading
        private ModuleData GetModuleData(string? processName, int processId)
        {
            // The native query runs first and the managed MainModule is the fallback. Messages
            // from each step are collected so a thrown exception carries the whole history. When
            // the fallback succeeds, the collected messages are discarded.
            var errMessage = new StringBuilder();
            var moduleData = new ModuleData();
            var process = null as Process;

            // Joins messages with a line break between them, none before the first.
            void ErrMessageAppend(string error)
            {
                if (errMessage.Length > 0)
                {
                    errMessage.AppendLine();
                }

                errMessage.Append(error);
            }

            // Wraps the collected messages with the PID and name; the callers throw the result.
            Exception ParseErrorMessage(Exception? ex = null)
            {
                return new Exception(
                    $"error(s) occurred on process (PID = {processId}, ProcessName = {processName}): {errMessage}",
                    ex
                );
            }

            // First try to read process info by Win32 APIs
            try
            {
                // A process that no longer exists throws here, and the lookup fails at once
                // without trying the fallback.
                process = Process.GetProcessById(processId);
            }
            catch (Exception ex)
            {
                ErrMessageAppend("failed to get process info because the process does not exist");

                throw ParseErrorMessage(ex);
            }

            // Limited-query access is the right requested for reading the image name.
            var hProcess = Kernel32.OpenProcess(
                dwDesiredAccess: Kernel32.ProcessAccess.PROCESS_QUERY_LIMITED_INFORMATION,
                bInheritHandle: false,
                dwProcessId: processId
            );

            if (hProcess != IntPtr.Zero)
            {
                try
                {
                    // capacity is in and out: going in, it is the buffer size in characters; on
                    // success, it is the length written, which ToString(0, capacity) uses to cut
                    // the path.
                    var capacity = 1024;
                    var outputBuffer = new StringBuilder(capacity);
                    var success = Kernel32.QueryFullProcessImageName(
                        hProcess: hProcess,
                        flags: 0, // 0 returns the Win32 path; 1 would return the native path
                        lpExeName: outputBuffer,
                        lpdwSize: ref capacity);

                    if (success)
                    {
                        var path = outputBuffer.ToString(0, capacity);
                        moduleData.ModulePath = path;

                        try
                        {
                            moduleData.Name = process?.ProcessName;
                            // A returned error message is recorded but does not stop the lookup.
                            var (productVersion, errorMessage) = FileVersionInfoHelper.GetProductVersion(path);
                            moduleData.ProductVersion = productVersion;
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                ErrMessageAppend(
                                    "Failed to get product version: " + errorMessage
                                );
                            }

                            // If the file cannot be read this throws, and the catch turns it into
                            // a wrapped exception without trying the fallback.
                            var fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                            moduleData.FileDescription = fileVersionInfo.FileDescription;
                            moduleData.FileVersion = fileVersionInfo.FileVersion;
                            moduleData.ProductName = fileVersionInfo.ProductName;

                            return moduleData;
                        }
                        catch (Exception ex)
                        {
                            ErrMessageAppend("Failed to find file or get version info of file '" + path + "'");

                            throw ParseErrorMessage(ex);
                        }
                    }

                    // Let's debug with last native error
                    var errCode = Marshal.GetLastPInvokeError();
                    ErrMessageAppend($"Failed to read the module info, error code = {errCode}");
                }
                finally
                {
                    // The handle is closed on every path out of the try, including the early
                    // return and the throw.
                    Kernel32.CloseHandle(hProcess);
                }
            }
            else
            {
                // Let's debug with last native error
                var errCode = Marshal.GetLastPInvokeError();
                ErrMessageAppend($"Failed to open process, error code = {errCode}");
            }

            // Then go back and try it in .NET
            try
            {
                // Reached when the process could not be opened or its image name could not be
                // read. If reading MainModule throws, the catch rethrows with every message
                // gathered so far.
                ErrMessageAppend("Trying to retrieve module info through managed class instead...");
                var module = process?.MainModule;

                // If MainModule is null, these fields stay null and the record is still returned.
                moduleData.ModulePath = module?.FileName;
                var (productVersion, errorMessage) = FileVersionInfoHelper.GetProductVersion(module?.FileName);
                moduleData.ProductVersion = productVersion;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ErrMessageAppend(
                        "Failed to get product version: " + errorMessage
                    );
                }

                moduleData.FileDescription = module?.FileVersionInfo?.FileDescription;
                moduleData.FileVersion = module?.FileVersionInfo?.FileVersion;
                moduleData.ProductName = module?.FileVersionInfo?.ProductName;
            }
            catch (Exception ex)
            {
                ErrMessageAppend("Failed to access property 'MainModule' of process");

                throw ParseErrorMessage(ex);
            }

            return moduleData;
        }

        private void RefreshAdapterList()
        {
            static bool IsLocalAddress(IPAddress ip)
            {
                // Only the two loopback constants are excluded; other addresses, including
                // link-local ones, are mapped.
                return ip.Equals(IPAddress.Loopback) || ip.Equals(IPAddress.IPv6Loopback);
            }

            // The map is rebuilt under the lock. Each interface gets its own try, so one failing
            // interface does not stop the rest. An address already in the map makes Add throw, and
            // the same catch then skips that interface's remaining addresses.
            lock (_lock)
            {
                _adapterIpToInfo.Clear();
                foreach (var iF in NetworkInterface.GetAllNetworkInterfaces())
                {
                    try
                    {
                        var unicasts = iF.GetIPProperties()?.UnicastAddresses;
                        // Interfaces with no unicast addresses or no name are skipped.
                        if (unicasts?.Any() == true && !string.IsNullOrEmpty(iF.Name))
                        {
                            foreach (var ip in unicasts
                                         .Where(x => IsLocalAddress(x.Address) == false)
                                         .Select(x => x.Address))
                            {
                                _adapterIpToInfo.Add(
                                    ip,
                                    new AdapterInfo { Name = iF.Name, Description = iF.Description }
                                );
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log
                            .Error("Failure during the collection of Network information.")
                            .Debug(
                                ex,
                                "RefreshAdapterList"
                            );
                    }
                }
            }
        }

        public List<NetworkDataUsageInfo> GetAllNetworkDataUsage()
        {
            // A counter is reported only if at least one of its byte totals is nonzero.
            static bool IsValid(NetworkCounterData d)
            {
                return d.IPv4SentTotalInBytes > 0
                       || d.IPv4ReceivedTotalInBytes > 0
                       || d.IPv6SentTotalInBytes > 0
                       || d.IPv6ReceivedTotalInBytes > 0;
            }

            // Fills one adapter's AppDataUsage with one entry per module path. The first valid
            // counter for a path creates the entry from its process's details, and every counter
            // on the adapter with that path is summed into it. For example, PIDs 10 and 20 both
            // running path P with 100 and 50 IPv4 bytes received give one entry of 150, described
            // by whichever PID is enumerated first; the Any check skips the later one.
            void UpdateAppDataUsage(NetworkDataUsageInfo result)
            {
                // A lazy query over the dictionary, evaluated again by the summing loop; both run
                // under the caller's lock.
                var countersOfAdapter = _networkCounterDataList.Where(x => x.Key.Item2.Name == result.AdapterName);

                using var e = countersOfAdapter.Where(x => IsValid(x.Value))
                .Select(x => (x.Key.Item1, x.Value))
                .GetEnumerator();

                while (e.MoveNext())
                {
                    var (processId, counterData) = e.Current;
                    if (!result.AppDataUsage.Any(x => x.ModulePath == counterData.ModulePath))
                    {
                        // it's for the first occurrence of the module
                        var app = GetAppDetail(processId);

                        // sum up all data of the module on this adapter
                        foreach (var i in countersOfAdapter.Where(x => x.Value.ModulePath == counterData.ModulePath))
                        {
                            app.IPv4ReceivedTotalInBytes += i.Value.IPv4ReceivedTotalInBytes;
                            app.IPv4SentTotalInBytes += i.Value.IPv4SentTotalInBytes;
                            app.IPv6ReceivedTotalInBytes += i.Value.IPv6ReceivedTotalInBytes;
                            app.IPv6SentTotalInBytes += i.Value.IPv6SentTotalInBytes;
                        }

                        result.AppDataUsage.Add(app);
                    }
                }
            }

            // Falls back to an empty entry when no module data is cached for the PID; the loop
            // still fills its byte totals.
            ApplicationInfoWithNetworkUsage GetAppDetail(int processId)
            {
                if (!_moduleDataList.ContainsKey(processId))
                {
                    return new ApplicationInfoWithNetworkUsage();
                }

                var module = _moduleDataList[processId];
                return new ApplicationInfoWithNetworkUsage
                {
                    Name = module.Name,
                    ModulePath = module.ModulePath,
                    ProductVersion = module.ProductVersion,
                    FileDescription = module.FileDescription,
                    FileVersion = module.FileVersion,
                    ProductName = module.ProductName,
                };
            }

            var results = new List<NetworkDataUsageInfo>();
            lock (_lock)
            {
                // Grouping by the AdapterInfo record collapses an adapter's several addresses into
                // one entry: an adapter with one IPv4 and one IPv6 address is reported once.
                foreach (var adapterInfo in _adapterIpToInfo.GroupBy(x => x.Value)
                             .Select(x => x.Key))
                {
                    var usage = new NetworkDataUsageInfo
                    {
                        AdapterName = adapterInfo.Name,
                        Description = adapterInfo.Description
                    };

                    UpdateAppDataUsage(usage);

                    // Adapters with no counted traffic since the last call are left out.
                    if (usage.AppDataUsage.Any())
                        results.Add(usage);
                }

                // Failures are logged once per snapshot and then forgotten, so those processes are
                // looked up again on their next event.
                lock (_knownErrorOccurrences)
                {
                    if (_knownErrorOccurrences.Count > 0)
                    {
                        _log.Error(
                            "the following process(es) got error in reading module info: "
                            + string.Join(", ", _knownErrorOccurrences.Select(i =>
                                $"{i.Item1} (PID: {i.Item2})")));
                        _knownErrorOccurrences.Clear();
                    }
                }

                // Clearing makes each call return only usage gathered since the previous call. The
                // module cache is dropped too, so a reused PID gets fresh details.
                _moduleDataList.Clear();
                _networkCounterDataList.Clear();
              
                return results;
            }
        }

        /// <summary>
        /// Details of one process's executable, filled by GetModuleData and copied into each
        /// snapshot entry.
        /// </summary>
        internal record ModuleData
        {
            // query by WinAPI QueryFullProcessImageName
            public string? Name;
            public string? ModulePath;

            // query by calling Diagnostic.FileVersionInfo.GetVersionInfo
            public string? ProductVersion;
            public string? FileDescription;
            public string? FileVersion;
            public string? ProductName;
        }

        internal record AdapterInfo
        {
            public string? Name;
            public string? Description;
        }

        /// <summary>
        /// Running totals for one process on one adapter; only non-negative event counts are added.
        /// </summary>
        internal record NetworkCounterData
        {
            /// <summary>
            /// The snapshot also uses this path to merge the counters of processes that run the
            /// same executable.
            /// </summary>
            public string? ModulePath;
            public ulong IPv4ReceivedTotalInBytes;
            public ulong IPv4SentTotalInBytes;
            public ulong IPv6ReceivedTotalInBytes;
            public ulong IPv6SentTotalInBytes;
        }
    }
}
