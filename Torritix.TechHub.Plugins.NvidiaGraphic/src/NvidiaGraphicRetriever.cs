/*
 * Collects per-GPU telemetry and descriptive data through NVAPI, and wraps each GPU's data in a
 * record with an instance id and a UTC collection time. Both public queries take the same lock,
 * list the physical GPUs, and map each GPU to the first display handle that reports it. They then
 * fill a record field by field. A field keeps its default when its NVAPI entry point is missing or
 * does not return Ok. A per-index name cache, shared by both queries, supplies GPU names, and both
 * queries derive the instance id from these names through the same WMI Plug and Play lookup.
 */
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System.Globalization;
using System.Text;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Contract for the two snapshot queries; implementations may return null instead of a list
    /// when no GPU can be read.
    /// </summary>
    public interface INvidiaGraphicRetriever
    {
        List<NvidiaGraphicDynamicInfoEx> GetGraphicDynamicInfo();
        List<NvidiaGraphicStaticInfoEx> GetGraphicStaticInfo();
    }

    /// <summary>
    /// Wraps one GPU's dynamic readings with the id used to match it to its static record and the
    /// moment it was sampled.
    /// </summary>
    public class NvidiaGraphicDynamicInfoEx
    {
        public string InstanceId { get; init; }
        public DateTimeOffset CollectionTime { get; init; }
        public NvidiaGraphicDynamicInfo DynamicInfo { get; init; }
    }

    /// <summary>
    /// Wraps one GPU's static description with the same kind of instance id as the dynamic record,
    /// so the two can be paired.
    /// </summary>
    public class NvidiaGraphicStaticInfoEx
    {
        public string InstanceId { get; init; }
        public DateTimeOffset CollectionTime { get; init; }
        public NvidiaGraphicStaticInfo StaticInfo { get; init; }
    }


    /// <summary>
    /// Serializes all NVAPI work behind one lock and builds a fresh handle enumeration on every
    /// query; handles are never kept between calls.
    /// </summary>
    public class NvidiaGraphicRetriever : DebugExProperty, INvidiaGraphicRetriever
    {
        private readonly IDtpLog _log;
        private readonly NvidiaGraphicApi _nvapi;
        /// <summary>
        /// Held for the whole of each public query, so the two queries never interleave NVAPI calls
        /// or edits to the name cache.
        /// </summary>
        private readonly object _nvapiLock;
        /// <summary>
        /// Keyed by physical GPU index within an enumeration; it keeps the last name read for each
        /// index across calls, so a failed name lookup reuses the earlier name or the "GPU{n}"
        /// placeholder.
        /// </summary>
        private readonly Dictionary<int, string> _cachedGpuName = [];

        public NvidiaGraphicRetriever(IDtpLog log) : base(log)
        {
            _log = log;
            _nvapi = new NvidiaGraphicApi();
            _nvapiLock = new object();
        }

        /// <summary>
        /// Returns the default tuple (null map, null array, count 0) on any early failure; callers
        /// test the map for null and the count for zero.
        /// </summary>
        private (IDictionary<NvPhysicalGpuHandle, NvDisplayHandle> displayHandles, NvPhysicalGpuHandle[] physicalGpuHandles, int physicalGpuCount) EnumerateHandles()
        {
            if (!_nvapi.IsAvailable)
            {
                _log.Debug($"{nameof(EnumerateHandles)} - NvApi is not available, reason: {_nvapi.FailureReason}");
                return default;
            }

            if ((_nvapi.NvAPI_EnumNvidiaDisplayHandle == null) || (_nvapi.NvAPI_GetPhysicalGPUsFromDisplay == null) || (_nvapi.NvAPI_EnumPhysicalGPUs == null))
            {
                _log.Debug($"{nameof(EnumerateHandles)} - NvAPI_EnumNvidiaDisplayHandle, NvAPI_GetPhysicalGPUsFromDisplay or NvAPI_EnumPhysicalGPUs is not available");
                return default;
            }

            // Fixed buffer of 64 slots that the enumeration call fills; physicalGpuCount tells how
            // many slots are valid.
            NvPhysicalGpuHandle[] physicalGpuHandles = new NvPhysicalGpuHandle[64];
            NvStatus status = _nvapi.NvAPI_EnumPhysicalGPUs(physicalGpuHandles, out int physicalGpuCount);
            if (status != NvStatus.Ok)
            {
                _log.Debug($"{nameof(EnumerateHandles)} - Status of {nameof(_nvapi.NvAPI_EnumPhysicalGPUs)}: {status}");
                return default;
            }
            
            Dictionary<NvPhysicalGpuHandle, NvDisplayHandle> displayHandles = [];
            // Probes display indexes 0 to 127 and stops at the first EndEnumeration; a display
            // whose GPU lookup fails is skipped, not treated as the end.
            for (int displayIndex = 0; displayIndex < 128; displayIndex++)
            {
                var displayHandle = new NvDisplayHandle();
                status = _nvapi.NvAPI_EnumNvidiaDisplayHandle(displayIndex, ref displayHandle);
                if (status == NvStatus.EndEnumeration)
                {
                    _log.Debug($"{nameof(EnumerateHandles)} - End enumeration with index: {displayIndex}");
                    break;
                }

                NvPhysicalGpuHandle[] gpuHandles = new NvPhysicalGpuHandle[64];
                status = _nvapi.NvAPI_GetPhysicalGPUsFromDisplay(displayHandle, gpuHandles, out uint gpuCount);
                if (status != NvStatus.Ok)
                {
                    _log.Debug($"{nameof(EnumerateHandles)} - {nameof(_nvapi.NvAPI_GetPhysicalGPUsFromDisplay)} return status \"{status}\" with index: {displayIndex}");
                    continue;
                }

                for (int i = 0; i < gpuCount; i++)
                {
                    // A GPU driving several displays keeps only the first display found, e.g.
                    // displays 0 and 1 on GPU A map A to display 0.
                    if (!displayHandles.ContainsKey(gpuHandles[i]))
                    {
                        displayHandles.Add(gpuHandles[i], displayHandle);
                    }
                }
            }

            _log.Debug($"{nameof(EnumerateHandles)} - total result of displayHandles: {displayHandles.Count}, physicalGpuCount: {physicalGpuCount}");
            return (displayHandles, physicalGpuHandles, physicalGpuCount);
        }

        /// <summary>
        /// Returns one record per physical GPU in enumeration order, or null when enumeration fails
        /// or maps no GPU to a display.
        /// </summary>
        public List<NvidiaGraphicDynamicInfoEx> GetGraphicDynamicInfo()
        {
            lock (_nvapiLock)
            {
                var (displayHandles, physicalGpuHandles, physicalGpuCount) = EnumerateHandles();
                if (displayHandles is null || !displayHandles.Any() || physicalGpuCount <= 0)
                {
                    _log.Trace($"{nameof(GetGraphicDynamicInfo)} - No display/gpu handler found, count of gpu: {physicalGpuCount}");
                    return null;
                }

                List<NvidiaGraphicDynamicInfoEx> result = [];
                for (int gpuIndex = 0; gpuIndex < physicalGpuCount; gpuIndex++)
                {
                    NvidiaGraphicDynamicInfo dynamicInfo = new();

                    // A GPU with no display in the map skips only the memory query; its other
                    // fields are still read.
                    if (displayHandles.TryGetValue(physicalGpuHandles[gpuIndex], out var displayHandler))
                    {
                        var driverMemoryInfo = new NvDisplayDriverMemoryInfo
                        {
                            Version = _nvapi.DisplayDriverMemoryInfoVer,
                            Values = new uint[5]
                        };
                        if (_nvapi.NvAPI_GetDisplayDriverMemoryInfo != null)
                        {
                            var ret = _nvapi.NvAPI_GetDisplayDriverMemoryInfo(displayHandler, ref driverMemoryInfo);
                            if (ret == NvStatus.Ok)
                            {
                                // The raw values are divided by 1024 before storing, e.g. 8388608
                                // becomes 8192; index 0 feeds the total and index 4 feeds the
                                // available memory.
                                dynamicInfo.TotalMemoryMb = driverMemoryInfo.Values[0] / 1024;
                                dynamicInfo.AvailableMemoryMb = driverMemoryInfo.Values[4] / 1024;
                            }
                        }
                    }

                    // Asks for base-clock frequencies, and the two domains read below are picked
                    // by their public clock id.
                    var gpuClockFrequencies = new NvGpuClockFrequencies
                    {
                        Version = _nvapi.GpuClockFrequenciesVer,
                        ClockType = (uint)NvGpuClockFrequenciesClockType.BaseClock,
                        FrequentDomains = new NvGpuClockFrequenciesDomain[32],
                    };
                    if (_nvapi.NvAPI_Gpu_GetAllClockFrequencies != null)
                    {
                        var ret = _nvapi.NvAPI_Gpu_GetAllClockFrequencies.Invoke(physicalGpuHandles[gpuIndex], ref gpuClockFrequencies);
                        if (ret == NvStatus.Ok)
                        {
                            dynamicInfo.BaseGpuFrequencyInKhz = (uint)gpuClockFrequencies.FrequentDomains[(int)NvGpuPublicClockId.ClockGraphics].Frequency;
                            dynamicInfo.BaseMemoryFrequencyInKhz = (uint)gpuClockFrequencies.FrequentDomains[(int)NvGpuPublicClockId.ClockMemory].Frequency;
                        }
                    }

                    var clocks = new NvClocks
                    {
                        Version = _nvapi.GpuClocksVer,
                        Clock = new uint[288]
                    };

                    if (_nvapi.NvAPI_GPU_GetAllClocks != null)
                    {
                        var ret = _nvapi.NvAPI_GPU_GetAllClocks.Invoke(physicalGpuHandles[gpuIndex], ref clocks);
                        if (ret == NvStatus.Ok)
                        {
                            // A zero at entry 30 counts as no reading, and entry 0 is used
                            // instead.
                            dynamicInfo.CurrentGpuFrequencyInKhz = (clocks.Clock[30] != 0) ? clocks.Clock[30] : clocks.Clock[0];
                            dynamicInfo.CurrentMemoryFrequencyInKhz = clocks.Clock[8];
                        }
                    }


                    var dynPstatesInfoEx = new NvDynamicPstatesInfoEx
                    {
                        Version = _nvapi.GpuDynamicPstatesInfoExVer,
                        UtilizationDomains = new NvUtilizationDomainEx[8]
                    };
                    // The extended utilization call is tried first; the older call runs only when
                    // the extended one is missing or fails, and domains marked not present count
                    // as 0 percent.
                    if (_nvapi.NvAPI_GPU_GetDynamicPstatesInfoEx != null
                        && _nvapi.NvAPI_GPU_GetDynamicPstatesInfoEx(physicalGpuHandles[gpuIndex], ref dynPstatesInfoEx) == NvStatus.Ok)
                    {
                        dynamicInfo.GpuUtilization = (uint)(dynPstatesInfoEx.UtilizationDomains[0].Present ? dynPstatesInfoEx.UtilizationDomains[0].Percentage : 0);
                        dynamicInfo.MemUtilization = (uint)(dynPstatesInfoEx.UtilizationDomains[1].Present ? dynPstatesInfoEx.UtilizationDomains[1].Percentage : 0);
                        dynamicInfo.EngineUtilization = (uint)(dynPstatesInfoEx.UtilizationDomains[2].Present ? dynPstatesInfoEx.UtilizationDomains[2].Percentage : 0);
                        dynamicInfo.BusUtilization = (uint)(dynPstatesInfoEx.UtilizationDomains[3].Present ? dynPstatesInfoEx.UtilizationDomains[3].Percentage : 0);
                    }
                    else if (_nvapi.NvAPI_GPU_GetDynamicPstatesInfo != null)
                    {
                        _log.Debug($"{nameof(GetGraphicDynamicInfo)} - Try {nameof(_nvapi.NvAPI_GPU_GetDynamicPstatesInfo)} if not successfully with EX version.");
                        var dynPstatesInfo = new NvDynamicPstatesInfo
                        {
                            Version = _nvapi.GpuDynamicPstatesInfoVer,
                            UtilizationDomains = new NvUtilizationDomain[8]
                        };

                        var ret = _nvapi.NvAPI_GPU_GetDynamicPstatesInfo(physicalGpuHandles[gpuIndex], ref dynPstatesInfo);
                        if (ret == NvStatus.Ok)
                        {
                            dynamicInfo.GpuUtilization = (uint)(dynPstatesInfo.UtilizationDomains[0].Present ? dynPstatesInfo.UtilizationDomains[0].Percentage : 0);
                            dynamicInfo.MemUtilization = (uint)(dynPstatesInfo.UtilizationDomains[1].Present ? dynPstatesInfo.UtilizationDomains[1].Percentage : 0);
                            dynamicInfo.EngineUtilization = (uint)(dynPstatesInfo.UtilizationDomains[2].Present ? dynPstatesInfo.UtilizationDomains[2].Percentage : 0);
                            dynamicInfo.BusUtilization = (uint)(dynPstatesInfo.UtilizationDomains[3].Present ? dynPstatesInfo.UtilizationDomains[3].Percentage : 0);
                        }
                    }

                    // info about percentage of the fan speed
                    dynamicInfo.FanSpeedPercent = GetCoolerInfoFromClientFanCoolersGetStatus(physicalGpuHandles[gpuIndex])
                            ?? GetCoolerInfoFromGetCoolerSettings(physicalGpuHandles[gpuIndex]);

                    // Room for 3 sensors is given, and the loop below takes the first sensor that
                    // is either the internal GPU controller or targets the GPU; if none matches,
                    // the temperature keeps its default.
                    var thermalSettings = new NvGPUThermalSettings
                    {
                        Version = _nvapi.GpuThermalSettingsVer,
                        Count = 3,
                        Sensor = new NvSensor[3]
                    };
                    if (_nvapi.NvAPI_GPU_GetThermalSettings != null)
                    {
                        var ret = _nvapi.NvAPI_GPU_GetThermalSettings(physicalGpuHandles[gpuIndex], (int)NvThermalTarget.All, ref thermalSettings);
                        if (ret == NvStatus.Ok && thermalSettings.Count > 0)
                        {
                            foreach (var sensor in thermalSettings.Sensor)
                            {
                                _log.Debug($"{nameof(GetGraphicDynamicInfo)} - Thermal controller: {thermalSettings.Sensor[0].Controller}, temperature: {thermalSettings.Sensor[0].CurrentTemp}");
                                if (sensor.Controller == NvThermalController.GpuInternal || sensor.Target == NvThermalTarget.Gpu)
                                {
                                    dynamicInfo.TemperatureCelsius = (int)sensor.CurrentTemp;
                                    break;
                                }
                            }
                        }
                    }

                    // TryAdd seeds the placeholder only the first time an index is seen; a later
                    // successful name lookup overwrites it.
                    _cachedGpuName.TryAdd(gpuIndex, $"GPU{gpuIndex}");
                    if (_nvapi.NvAPI_GPU_GetFullName(physicalGpuHandles[gpuIndex], out string physicalName) == NvStatus.Ok)
                    {
                        _cachedGpuName[gpuIndex] = physicalName;
                    }

                    var name = _cachedGpuName[gpuIndex];
                    // The same-name count includes only lower indexes, e.g. two GPUs named X at
                    // indexes 0 and 1 get counts 0 and 1 and so match the first and second WMI
                    // devices.
                    result.Add(new NvidiaGraphicDynamicInfoEx
                    {
                        InstanceId = "DiscreteGraphics_" + GetNvidiaPnPDeviceIdOrDefault(name, _cachedGpuName.Count(g => g.Key < gpuIndex && g.Value == name), $"GPU{gpuIndex}"),
                        CollectionTime = DateTimeOffset.UtcNow,
                        DynamicInfo = dynamicInfo
                    });
                }

                return result;
            }

            // Reads fan level through the newer cooler-status call and returns the first item's
            // current level when at least one item is reported; otherwise it logs a warning and
            // returns null so the caller falls back to the older call.
            uint? GetCoolerInfoFromClientFanCoolersGetStatus(NvPhysicalGpuHandle handle)
            {
                var fanCoolersStatus = new NvFanCoolersStatus
                {
                    Version = _nvapi.GpuFanCoolersStatusVer,
                    Items = new NvFanCoolersStatusItem[32]
                };
                if (_nvapi.NvAPI_GPU_ClientFanCoolersGetStatus != null)
                {
                    if (_nvapi.NvAPI_GPU_ClientFanCoolersGetStatus(handle, ref fanCoolersStatus) == NvStatus.Ok && fanCoolersStatus.Count > 0)
                    {
                        return fanCoolersStatus.Items[0].CurrentLevel;
                    }
                }

                _log.Warning($"Not able to get fan speed percent by {nameof(_nvapi.NvAPI_GPU_ClientFanCoolersGetStatus)}");
                return null;
            }

            // Get cooler settings from NVAPI_GPU_GetCoolerSettings call. The old interface.
            // Returns levels in percentage about fan; e.g. 38, 64; null for not able to get by NVAPI call.
            uint? GetCoolerInfoFromGetCoolerSettings(NvPhysicalGpuHandle handle)
            {
                // Fallback reader: when both readers fail, both warnings are logged and the fan
                // percentage is left null.
                var coolerSettings = new NvGPUCoolerSettings
                {
                    Version = _nvapi.GpuCoolerSettingsVer,
                    Cooler = new NvCooler[20]
                };
                if (_nvapi.NvAPI_GPU_GetCoolerSettings != null)
                {
                    if (_nvapi.NvAPI_GPU_GetCoolerSettings(handle, (int)NvCoolerTarget.All, ref coolerSettings) == NvStatus.Ok 
                        && coolerSettings.Count > 0)
                    {
                        // Only the first cooler is reported, and its signed level is cast to uint.
                        return (uint)coolerSettings.Cooler[0].CurrentLevel;
                    }
                }

                _log.Warning($"Not able to get fan speed percent by {nameof(_nvapi.NvAPI_GPU_GetCoolerSettings)}");
                return null;
            }
        }

        /// <summary>
        /// Mirrors the dynamic query's enumeration, early null return and name caching, but records
        /// descriptive fields that do not change while the GPU runs.
        /// </summary>
        public List<NvidiaGraphicStaticInfoEx> GetGraphicStaticInfo()
        {
            lock (_nvapiLock)
            {
                var (displayHandles, physicalGpuHandles, physicalGpuCount) = EnumerateHandles();
                if (displayHandles is null || !displayHandles.Any() || physicalGpuCount <= 0)
                {
                    _log.Trace($"{nameof(GetGraphicStaticInfo)} - No display/gpu handler found, count of gpu: {physicalGpuCount}");
                    return null;
                }

                List<NvidiaGraphicStaticInfoEx> result = [];
                for (int gpuIndex = 0; gpuIndex < physicalGpuCount; gpuIndex++)
                {
                    _cachedGpuName.TryAdd(gpuIndex, $"GPU{gpuIndex}");
                    if (_nvapi.NvAPI_GPU_GetFullName(physicalGpuHandles[gpuIndex], out string physicalName) == NvStatus.Ok)
                    {
                        _cachedGpuName[gpuIndex] = physicalName;
                    }
                    NvidiaGraphicStaticInfo staticInfo = new()
                    {
                        Name = _cachedGpuName[gpuIndex],
                        Description = "Video Adapter",
                        BiosVersion = _nvapi.NvAPI_GPU_GetVbiosVersionString(physicalGpuHandles[gpuIndex], out string biosVersion) == NvStatus.Ok ? biosVersion : null,
                    };

                    uint driverVersion = 0;
                    // Receives the branch text from the call, which is not copied into the result;
                    // only the numeric version is used.
                    StringBuilder buildBranch = new(64);
                    if (_nvapi.NvAPI_SYS_GetDriverAndBranchVersion != null
                        && _nvapi.NvAPI_SYS_GetDriverAndBranchVersion(ref driverVersion, buildBranch) == NvStatus.Ok)
                    {
                        // The version number holds the minor part in its last two decimal digits,
                        // e.g. 53112 gives "531.12" and 47003 gives "470.03"; the invariant
                        // culture keeps the format fixed.
                        staticInfo.DriverVersion = $"{driverVersion / 100}.{(driverVersion % 100).ToString("00", CultureInfo.InvariantCulture)}";
                    }

                    var driverMemoryInfo = new NvDisplayDriverMemoryInfo
                    {
                        Version = _nvapi.DisplayDriverMemoryInfoVer,
                        Values = new uint[5]
                    };
                    // Needs both the entry point and a display handle for this GPU; otherwise
                    // FrameBufferMb keeps its default.
                    if (_nvapi.NvAPI_GetDisplayDriverMemoryInfo != null && displayHandles.TryGetValue(physicalGpuHandles[gpuIndex], out NvDisplayHandle display))
                    {
                        var ret = _nvapi.NvAPI_GetDisplayDriverMemoryInfo(display, ref driverMemoryInfo);
                        if (ret == NvStatus.Ok)
                        {
                            staticInfo.FrameBufferMb = driverMemoryInfo.Values[0] / 1024;
                        }
                    }

                    // Every GPU returned here is tagged as discrete.
                    staticInfo.Capability.Add(Capability.Dgpu);

                    result.Add(new NvidiaGraphicStaticInfoEx
                    {
                        InstanceId = "DiscreteGraphics_" + GetNvidiaPnPDeviceIdOrDefault(staticInfo.Name, _cachedGpuName.Count(g => g.Key < gpuIndex && g.Value == staticInfo.Name), $"GPU{gpuIndex}"), // NVIDIA PNPDeviceID as instanceId for static-section, if exist by WMI query
                        CollectionTime = DateTimeOffset.UtcNow,
                        StaticInfo = staticInfo
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the PnP ID of the sameNameIndex-th matching device, so GPUs of one name get one
        /// device each. Returns defaultDeviceId when the name is empty, when no such NVIDIA device
        /// of the display class matches, or when the WMI query throws.
        /// </summary>
        private string GetNvidiaPnPDeviceIdOrDefault(string productName, int sameNameIndex, string defaultDeviceId)
        {
            // A null or empty name skips WMI entirely.
            if (string.IsNullOrEmpty(productName))
            {
                return defaultDeviceId;
            }

            // Query all the PCI bus devices / graphics cards
            string classGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again, e.g. A'B becomes A\'B.
            string safeProductName = productName.Replace("\\", "\\\\").Replace("'", "\\'");
            string query = $"Win32_PnPEntity WHERE ClassGuid = '{classGuid}' AND Manufacturer Like '%%NVIDIA%%' AND Name Like '%%{safeProductName}%%'";
            try
            {
                // The using declaration disposes the result collection whichever way the method
                // leaves.
                using var managementObjects = new SmarterWmiHelper2(query).Get();
                // Skip moves past the earlier same-name matches; when there are fewer matches than
                // sameNameIndex + 1, or the device has no PNPDeviceID, the default id is returned.
                return managementObjects?.ToList()?.Skip(sameNameIndex).FirstOrDefault()?.GetValueOrDefault<string>("PNPDeviceID", null) ?? defaultDeviceId;
            }
            catch (Exception ex)
            {
                // Any exception from the WMI query is logged and swallowed, so a failed lookup
                // never fails the whole snapshot.
                _log.Error(ex, "An exception occurred while accessing PNPDeviceID, return defaultDeviceId instead.");
                return defaultDeviceId;
            }
        }
    }
}
