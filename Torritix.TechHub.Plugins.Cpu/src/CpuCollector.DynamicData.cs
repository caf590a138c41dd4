/*
 * Samples per-processor CPU load from the Windows "Processor Information" performance counters and
 * adds per-core frequency from the IPF client and clock speed from WMI Win32_Processor. At start,
 * BuildAllPerformanceCounters groups the counter instances into CpuMisc entries in
 * _cpuMiscDataMap, keyed by names such as "Cpu_0", and takes a first sample on the shared
 * _pcQuery. On each collection, GetAllCpuDynamicData takes a new sample and reads every counter
 * into one CpuDynamicData per key. The map is filled only at start, so the set of reported items
 * stays fixed afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Datatypes;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;
using Newtonsoft.Json.Linq;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins
{
    public partial class CpuCollector
    {
        // Path examples:  "Platform.CPU.Performance.Core[0].Frequency";
        private const string IpfCpuPerfDomain = "Platform.CPU.Performance";
        private const string IpfCpuInfoDomain = "Platform.CPU.Info";

        /// <summary>
        /// Counters has one entry per name in counterNames, in the same order; an entry is null
        /// when its counter could not be created.
        /// </summary>
        private record ProcessorMisc(string Name, int ProcessorIndex, IPdhCounter[] Counters);

        /// <summary>
        /// CupIndex is the parsed processor group number, or -1 for the "_Total" instance;
        /// CurrentClockSpeed is null when no WMI DeviceID matches the key.
        /// </summary>
        private record CpuMisc(int CupIndex, uint? CurrentClockSpeed, List<ProcessorMisc> Processors);

        private readonly Dictionary<string, CpuMisc> _cpuMiscDataMap = new();

        private const int FirstSampleTime = 1000; // milliseconds.

        private IPdhQuery _pcQuery;

        private void OnStart_CpuDynamicData()
        {
            // Counters are built before the IPF check, so PDH data is collected even without an
            // IPF client.
            BuildAllPerformanceCounters();

            if (_ipfClient is null)
            {
                return;
            }

            string domain = IpfCpuPerfDomain;

            try
            {
                // Only used to log, at Trace level, which property paths and types the IPF domain
                // offers; a failure is logged and does not affect collection.
                var data = _ipfClient.GetProperties(domain);
                // ReSharper disable once UseStringInterpolation
                var lines = new List<string> { String.Format("data items supported at domain '{0}':", domain) };
                foreach ((string path, var type) in data)
                {
                    // ReSharper disable once UseStringInterpolation
                    lines.Add(String.Format("  {0}: {1}", path, type));
                }
                _log.Trace(String.Join(Environment.NewLine, lines));
            }
            catch (Exception ex)
            {
                _log.Error($"failed to query IPF information at domain '{domain}':")
                    .Debug(ex);
            }
        }

        private void BuildAllPerformanceCounters()
        {
            const string categoryName = "Processor Information";
            string[] counterNames =
            {
                "% C1 Time",
                "% C2 Time",
                "% C3 Time",
                "% Idle Time",
                "% Processor Time"
            };

            // The query is opened once and reused on later calls; _GetInstanceNames sets it back
            // to null on failure.
            _pcQuery ??= PdhQuery.OpenQuery();

            using var matched = new SmarterWmiHelper2(@"root\cimv2", @"Win32_Processor").Get();

            string[] instanceNames = _GetInstanceNames();
            if (instanceNames is null)
            {
                return;
            }

            foreach (string instName in instanceNames)
            {
                string[] parts = instName.Split(',');
                string groupPart = parts.FirstOrDefault();
                // Keeps instances whose first part is a non-negative integer group or exactly
                // "_Total"; any other instance is skipped.
                if (groupPart is null || !IsInt(groupPart) && groupPart != "_Total")
                {
                    continue;
                }

                string processorPart = parts.ElementAtOrDefault(1);
                // A group total such as "1,_Total" is skipped, so a group entry holds only its
                // individual processors.
                if (IsInt(groupPart) && processorPart == "_Total")
                {
                    continue;
                }

                // "0" gives "Cpu_0" and "_Total" gives "Cpu_total". For "_Total" processorPart is null, so
                // the name is just "Processor" with index -1.
                string cpuName = "Cpu_" + groupPart.ToLower().TrimStart('_');
                string processorName = "Processor" + processorPart;
                // Example: instance "1,4" gives key "Cpu_1", name "Processor4" and index 4; a
                // non-numeric processor part gives index -1.
                int processorIndex = int.TryParse(processorPart, out int parsedIndex) ? parsedIndex : -1;
                if (!_cpuMiscDataMap.TryGetValue(cpuName, out var cpu))
                {
                    _cpuMiscDataMap[cpuName] = cpu = new CpuMisc(
                        int.TryParse(groupPart, out int groupIndex) ? groupIndex : -1,
                        _GetCurrentClockSpeed(cpuName),
                        new List<ProcessorMisc>());
                }

                // A counter that fails to be created becomes a null entry instead of dropping the
                // processor, so Counters always has five positions.
                cpu.Processors.Add(new ProcessorMisc(processorName, processorIndex,
                    counterNames.Select(counterName => _CreateCounter(counterName, instName)).ToArray()));
            }

            foreach ((string _, var cpu) in _cpuMiscDataMap)
            {
                // Sorting by numeric index puts processors in the order 0, 1, 2 … whatever order
                // the instance names were listed in.
                cpu.Processors.Sort((a, b) => a.ProcessorIndex - b.ProcessorIndex);
            }

            try
            {
                // Percentage counters need two samples to produce a value, so a first sample is
                // taken here and the thread waits FirstSampleTime (one second) before any
                // collection.
                _pcQuery.CollectData();
                Thread.Sleep(FirstSampleTime);
            }
            catch (Exception e)
            {
                _log.Error(e, "failed to collect initial data for performance counters");
            }

            return;

            uint? _GetCurrentClockSpeed(string id)
            {
                // Maps a WMI DeviceID such as "CPU0" through TranslateCpuId to "Cpu_0" and returns
                // that processor's CurrentClockSpeed; no match, as for "Cpu_total", gives null.
                return matched.FirstOrDefault(o => TranslateCpuId(o.GetValueOrDefault<string>("DeviceID")) == id)
                    ?.GetValueOrDefault<uint>("CurrentClockSpeed");
            }

            string[] _GetInstanceNames()
            {
                // Sample return: [ "0,0,_Total", "0,0", "0,1", "0,2", "0,3", "0,4", "0,5", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "_Total" ]
                try
                {
                    return _pcQuery.GetInstanceNames(categoryName);
                }
                catch (Exception e)
                {
                    _log.Error(e, "failed to get instance names of perf counters");

                    // Clearing the query makes GetAllCpuDynamicData skip sampling, and the null
                    // return leaves _cpuMiscDataMap empty; the WMI DeviceIDs are logged at Debug
                    // level.
                    _pcQuery = null;
                    try
                    {
                        _log.Debug(
                            $"DeviceID of processors from WMI Win32_Processor: {String.Join(", ", matched.Select(obj => obj.GetValueOrDefault<string>("DeviceID")))}");
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, "failed to query DeviceIDs from WMI Win32_Processor");
                    }

                    return null;
                }
            }

            IPdhCounter _CreateCounter(string counterName, string instanceName)
            {
                try
                {
                    // Returning null lets the other counters of the same instance still be
                    // created.
                    return _pcQuery.CreateCounter(categoryName, counterName, instanceName);
                }
                catch (Exception e)
                {
                    _log.Error(e, "failed to create performance counter");
                    return null;
                }
            }
        }

        private Dictionary<string, CpuDynamicData> GetAllCpuDynamicData()
        {
            // Per-core frequencies from the IPF "Core" array, by core position; the array is null
            // without an IPF client, and an element is null when its Frequency yields no value.
            var freqArray = _ipfClient?.GetArray(IpfCpuPerfDomain + ".Core", true, _log)?.Select(element =>
            {
                var p = element.GetProperty("Frequency", true, _log);
                return p?.AsType<uint>(true, _log);
            }).ToArray();

            try
            {
                _pcQuery?.CollectData();
            }
            catch (Exception e)
            {
                _log.Error(e, "failed to collect data for performance counters");
            }

            return _cpuMiscDataMap.ToDictionary(kvp => kvp.Key, kvp =>
            {
                var msg = new CpuDynamicData { CurrentClockSpeedMHz = kvp.Value.CurrentClockSpeed };
                msg.Processors.AddRange(kvp.Value.Processors.Select(p =>
                {
                    // A failed read, or a null counter, gives null for that field only.
                    ulong? ReadValue(IPdhCounter counter)
                    {
                        try
                        {
                            return counter?.ReadValue<ulong>();
                        }
                        catch (Exception e)
                        {
                            _log.Error(e, "failed to read data from counter");
                            return null;
                        }
                    }

                    // Counter positions follow counterNames (0 = % C1 Time … 4 = % Processor
                    // Time). Frequency is set only for group 0 and an index inside freqArray: with
                    // 8 frequencies, Processor9 of group 0, every processor of group 1 and
                    // "_Total" (-1) get null.
                    return new ProcessorPerformance
                    {
                        Name = p.Name,
                        PercentC1Time = ReadValue(p.Counters[0]),
                        PercentC2Time = ReadValue(p.Counters[1]),
                        PercentC3Time = ReadValue(p.Counters[2]),
                        PercentIdleTime = ReadValue(p.Counters[3]),
                        PercentProcessorTime = ReadValue(p.Counters[4]),
                        CurrentClockSpeedMHz = kvp.Value.CupIndex != 0 || p.ProcessorIndex < 0 ||
                                               p.ProcessorIndex >= (freqArray?.Length ?? 0)
                            ? null
                            : freqArray?[p.ProcessorIndex]
                    };
                }));

                return msg;
            });
        }

        [CollectionMethodAttribute]
        private List<CollectionDatatypeItem<CpuDynamicData>> CollectDynamicData(ItemId itemId, CancellationToken _)
        {
            var now = DateTimeOffset.UtcNow;
            // All items share one timestamp; an "all" request returns every key, otherwise only
            // the key equal to itemId.
            var dynamicDataItems = GetAllCpuDynamicData()
                .Where(i => itemId.IsAll || itemId == new ItemId(i.Key))
                .Select(i => new CollectionDatatypeItem<CpuDynamicData>(i.Value, new ItemId(i.Key), now));

            // A specific id without a match throws, while an "all" request on an empty map returns
            // an empty list.
            if (!itemId.IsAll && !dynamicDataItems.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"'{itemId}' is not found");
            }

            return dynamicDataItems.ToList();
        }
    }
}
