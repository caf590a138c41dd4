/*
 * Provides the single OSSystemPerf item: system-wide values of the Windows "System" performance
 * object such as processor queue length, thread and process counts, uptime and file I/O rates.
 * OnStart_OSSystemPerf opens _osPerfQuery, creates one counter per PerfCounterIndex in the shared
 * _counterMap and takes a first sample. CollectOSSystemPerf then samples the query again and reads
 * each counter through GetCounterValue. Without a query every collection throws, so start must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Exceptions;
using Newtonsoft.Json;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// methods and logic for OSSystemPerf data
    /// </summary>
    public partial class CpuCollector
    {
        private void OnStart_OSSystemPerf()
        {
            // https://docs.microsoft.com/zh-cn/windows/win32/api/pdh/ns-pdh-pdh_counter_path_elements_a
            const string objectName = "System";
            // The System object is addressed without an instance name.
            string instanceName = string.Empty;
            Dictionary<PerfCounterIndex, string> perfCounters = new()
            {
                { PerfCounterIndex.ProcessorQueueLength, "Processor Queue Length" },
                { PerfCounterIndex.Threads, "Threads" },
                { PerfCounterIndex.Processes, "Processes" },
                { PerfCounterIndex.SystemUpTime, "System Up Time" },
                { PerfCounterIndex.FileReadBytesPerSec, "File Read Bytes/sec" },
                { PerfCounterIndex.FileReadOperationsPerSec, "File Read Operations/sec" },
                { PerfCounterIndex.FileWriteBytesPerSec, "File Write Bytes/sec" },
                { PerfCounterIndex.FileWriteOperationsPerSec, "File Write Operations/sec" },
            };

            try
            {
                _osPerfQuery ??= PdhQuery.OpenQuery();
            }
            catch (Exception e)
            {
                _log.Error(e, "failed to create PHD query for datatype OSSystemPerf");
                return;
            }

            // Counters that fail are counted and left out of _counterMap; GetCounterValue later
            // returns null for them.
            int failureCount = 0;
            foreach ((var index, string name) in perfCounters)
            {
                try
                {
                    _counterMap[index] = _osPerfQuery.CreateCounter(objectName, name, instanceName);
                }
                catch (Exception e)
                {
                    ++failureCount;
                    _log.Error($"failed to create PDH perf counter: {objectName}/{name}: {e.Message}");
                }
            }

            // When any counter fails, the same values are read once from WMI and only written to
            // the Debug log; the result is not stored or used by collection.
            if (failureCount > 0)
            {
                // try legacy approach
                try
                {
                    using var counters = new SmarterWmiHelper2(@"root\cimv2", @"Win32_PerfFormattedData_PerfOS_System").Get();
                    var counter = counters.FirstOrDefault() ?? throw new Exception("WMI Win32_PerfFormattedData_PerfOS_System returns 0 object");
                    OSSystemPerf msg = new OSSystemPerf
                    {
                        ProcessorQueueLength = counter.GetValueOrDefault<uint>("ProcessorQueueLength"),
                        Threads = counter.GetValueOrDefault<uint>("Threads"),
                        Processes = counter.GetValueOrDefault<uint>("Processes"),
                        SystemUpTimeInSeconds = counter.GetValueOrDefault<ulong>("SystemUpTime"),
                        FileReadBytesPerSec = counter.GetValueOrDefault<ulong>("FileReadBytesPerSec"),
                        FileReadOperationsPerSec = counter.GetValueOrDefault<uint>("FileReadOperationsPerSec"),
                        FileWriteBytesPerSec = counter.GetValueOrDefault<ulong>("FileWriteBytesPerSec"),
                        FileWriteOperationsPerSec = counter.GetValueOrDefault<uint>("FileWriteOperationsPerSec")
                    };
                    _log.Debug($"OSSystemPerf from WMI Win32_PerfFormattedData_PerfOS_System: {JsonConvert.SerializeObject(msg.ToExpandoObject())}");
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "failed to query Win32_PerfFormattedData_PerfOS_System from WMI");
                }
            }

            // The query is dropped only when every counter failed, which makes CollectOSSystemPerf
            // throw; with at least one counter, partial data is still reported.
            if (failureCount == perfCounters.Count)
            {
                _osPerfQuery = null;
                return;
            }

            try
            {
                // Per-second counters need a previous sample, so this first sample lets the first
                // collection compute them.
                _osPerfQuery.CollectData();
            }
            catch (Exception e)
            {
                _log.Error($"failed to collect the first samples for PDH perf counter: {e.Message}");
            }
        }

        public static readonly ItemId OsPerfItemId = new ItemId("OSSystemPerf");

        [CollectionMethodAttribute]
        private List<CollectionDatatypeItem<OSSystemPerf>> CollectOSSystemPerf(ItemId itemId, CancellationToken ct)
        {
            // An "all" request or exactly OsPerfItemId is accepted; any other specific id is
            // rejected.
            if (itemId.IsSpecific && itemId != OsPerfItemId)
            {
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");
            }

            if (_osPerfQuery is null)
            {
                throw new DtpException("cannot read OSSystemPerf from PDH performance counters");
            }

            // One sample before the reads makes all eight values come from the same collection; a
            // failure here propagates to the caller.
            _osPerfQuery.CollectData();

            var ret = new List<CollectionDatatypeItem<OSSystemPerf>>();
            void add(OSSystemPerf d) => ret.Add(new CollectionDatatypeItem<OSSystemPerf>(d, OsPerfItemId, DateTimeOffset.UtcNow));

            // Each field is null when its counter was never created or its read failed, so one bad
            // counter does not fail the item.
            var msg = new OSSystemPerf
            {
                ProcessorQueueLength = GetCounterValue<uint>(PerfCounterIndex.ProcessorQueueLength),
                Threads = GetCounterValue<uint>(PerfCounterIndex.Threads),
                Processes = GetCounterValue<uint>(PerfCounterIndex.Processes),
                SystemUpTimeInSeconds = GetCounterValue<ulong>(PerfCounterIndex.SystemUpTime),
                FileReadBytesPerSec = GetCounterValue<ulong>(PerfCounterIndex.FileReadBytesPerSec),
                FileReadOperationsPerSec = GetCounterValue<uint>(PerfCounterIndex.FileReadOperationsPerSec),
                FileWriteBytesPerSec = GetCounterValue<ulong>(PerfCounterIndex.FileWriteBytesPerSec),
                FileWriteOperationsPerSec = GetCounterValue<uint>(PerfCounterIndex.FileWriteOperationsPerSec),
            };

            add(msg);

            return ret;
        }
    }
}
