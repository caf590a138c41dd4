/*
 * Translates monitoring data objects from the proxy interface namespace into the adapter contract
 * types of the same short name. A static table pairs each adapter type with its proxy type, so
 * FindDataTypeMappingInfo can resolve either side from a full type name and throws when no pair
 * exists. ConvertFromProxy checks the runtime type of one proxy object and builds a fresh adapter
 * object by copying its members. Nested objects and lists are rebuilt with null guards, and enums
 * are translated by member name. An unmatched type is logged through the instance logger and
 * yields null. The table and the converter are separate, so a type needs an entry in each.
 */
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using ISystemInformation = RalveZa.DthProxy.Interfaces.DtpProxy.SystemInformation;
using SystemInformation = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.SystemInformation;
using ILog = Torritix.Obviria.Logger.ILog;





namespace RalveZa.Plugin.DtpAdapter
{
    /// <summary>
    /// The class keeps no per-call state. Its only instance field is the logger, and the shown code
    /// only reads the static mapping table, so one instance can serve lookups and conversions in
    /// any order. Neither public method needs the other to have been called first, and neither
    /// changes anything that a later call would see.
    /// </summary>
    internal class DataConverter
    {
        /// <summary>
        /// In each entry, the first type comes from the adapter contract namespace and the second
        /// from the proxy namespace. FindDataTypeMappingInfo scans the entries in the order listed.
        /// The SystemInformation pair uses the file's using aliases because both namespaces declare
        /// a type with that name: the SystemInformation alias names the adapter type and
        /// ISystemInformation names the proxy one. Adding a pair here only makes the names
        /// resolvable; ConvertFromProxy also needs its own case for the type before it can convert
        /// it.
        /// </summary>
        private static readonly List<DataTypeMappingInfo> datatypeMappings = new List<DataTypeMappingInfo>()
        {
            new DataTypeMappingInfo(typeof(CpuDynamicData), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.CpuDynamicData)),
            new DataTypeMappingInfo(typeof(ThermalInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.ThermalInfo)),
            new DataTypeMappingInfo(typeof(MemoryDynamicInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.MemoryDynamicInfo)),
            new DataTypeMappingInfo(typeof(PhysicalDiskDynamicInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.PhysicalDiskDynamicInfo)),
            new DataTypeMappingInfo(typeof(SmartDynamicInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.SmartDynamicInfo)),
            new DataTypeMappingInfo(typeof(SmartNvmeInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.SmartNvmeInfo)),
            new DataTypeMappingInfo(typeof(NvidiaGraphicDynamicInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.NvidiaGraphicDynamicInfo)),
            new DataTypeMappingInfo(typeof(AmdGraphicDynamicInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.AmdGraphicDynamicInfo)),
            new DataTypeMappingInfo(typeof(BatterySessionAnalysis), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.BatterySessionAnalysis)),
            new DataTypeMappingInfo(typeof(CpuAnalysis), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.CpuAnalysis)),
            new DataTypeMappingInfo(typeof(OsSystemPerfAnalysis), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.OsSystemPerfAnalysis)),
            new DataTypeMappingInfo(typeof(MemoryAnalysis), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.MemoryAnalysis)),
            new DataTypeMappingInfo(typeof(PhysicalDiskAnalysis), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.PhysicalDiskAnalysis)),
            new DataTypeMappingInfo(typeof(SystemInformation), typeof(ISystemInformation)),
            new DataTypeMappingInfo(typeof(OperatingSystemInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.OperatingSystemInfo)),
            new DataTypeMappingInfo(typeof(MemoryStaticInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.MemoryStaticInfo)),
            new DataTypeMappingInfo(typeof(PhysicalDiskStaticInfo), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.PhysicalDiskStaticInfo)),
            new DataTypeMappingInfo(typeof(BatteryStaticData), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.BatteryStaticData)),
            new DataTypeMappingInfo(typeof(CpuThermalData), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.CpuThermalData)),
            new DataTypeMappingInfo(typeof(ProcessInformation), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.ProcessInformation)),
            new DataTypeMappingInfo(typeof(ProcessInformationSet), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.ProcessInformationSet)),
            new DataTypeMappingInfo(typeof(PowerSource), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.PowerSource)),
            new DataTypeMappingInfo(typeof(ServiceStatus), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.ServiceStatus)),
            new DataTypeMappingInfo(typeof(OSSystemPerf), typeof(RalveZa.DthProxy.Interfaces.DtpProxy.OSSystemPerf)),
        };

        /// <summary>
        /// Only the default branch of ConvertFromProxy uses this field, to report a type it cannot
        /// convert. No other path in this class writes to the log, so successful conversions and
        /// lookup failures leave no log entry here.
        /// </summary>
        private readonly ILog _Logger;

        /// <summary>
        /// The constructor stores the logger and nothing else. The mapping table needs no setup
        /// here because it is a static field, initialized once per application domain before the
        /// class is first used.
        /// </summary>
        public DataConverter(ILog log)
        {
            // The logger is stored without a null check. A null logger is accepted here and only
            // causes a failure later, when ConvertFromProxy reaches its default branch and calls
            // Warn on it.
            _Logger = log;
        }

        /// <summary>
        /// Resolves one side of a type pair from the other. When isSourceAdapter is true (the
        /// default), sourceType is compared with the adapter type names, and the caller reads the
        /// matching proxy type from the returned entry. When it is false, sourceType is compared
        /// with the proxy type names instead. For example, passing the adapter MemoryStaticInfo
        /// full name returns the entry that pairs it with the proxy MemoryStaticInfo. The method
        /// never returns null: a miss throws.
        /// </summary>
        public DataTypeMappingInfo FindDataTypeMappingInfo(string sourceType, bool isSourceAdapter=true)
        {
            // Matches on Type.ToString(), which yields the namespace-qualified name, so callers
            // must pass the full name such as
            // "Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.CpuDynamicData", not the
            // short name. The comparison is ordinal and case-sensitive. FirstOrDefault returns the
            // first entry in list order, so if two entries share a name, the later one can never
            // be found this way.
            DataTypeMappingInfo ret = datatypeMappings.FirstOrDefault(map => (isSourceAdapter ? (map.AdapterType.ToString() == sourceType) : (map.ProxyType.ToString() == sourceType)));
            // Reached when no entry matches. This covers a null sourceType, because every
            // comparison against null is false. It also covers a name from the other namespace: a
            // proxy name passed with isSourceAdapter true cannot match, because the two namespaces
            // differ even where the short names are equal.
            if (ret == null)
            {
                // The label names the side being sought, which is the opposite of the side
                // searched. An adapter name that fails to match reports a missing proxy datatype,
                // and a proxy name that fails reports a missing adapter datatype.
                string s = isSourceAdapter ? "proxy" : "adapter";
                // The exception is a plain Exception carrying only a message, so a caller that
                // wants to tell this failure apart from others must catch Exception broadly or
                // inspect the text. The message ends with sourceType exactly as passed. A short
                // name such as CpuDynamicData therefore produces "Error finding corresponding
                // proxy datatype for CpuDynamicData".
                throw new Exception("Error finding corresponding " + s + " datatype for " + sourceType);
            }
            // The returned entry is the shared static instance from the table, not a new object.
            // If DataTypeMappingInfo has settable members, a change made through this reference is
            // seen by every later lookup in the process.
            return ret;
        }

        /// <summary>
        /// Converts one proxy object into the adapter contract object of the same short name and
        /// returns it typed as object, so the caller must cast. Every branch creates new top-level
        /// and nested objects. Strings and other member values are assigned as they are, so
        /// reference-typed members end up shared with the source. Any adapter member that a case
        /// does not assign keeps its default value.
        /// </summary>
        public object ConvertFromProxy(object proxyData)
        {
            // Cases are tested top to bottom, and the first type pattern that matches wins. A case
            // for a base type must therefore sit below any case for a type derived from it. A null
            // proxyData matches no type pattern and falls to default, where GetType is called on
            // it and throws NullReferenceException. Callers must therefore pass a non-null object.
            switch (proxyData)
            {
                case RalveZa.DthProxy.Interfaces.DtpProxy.CpuDynamicData cpu:
                    // When Processors is null, the ?. operator skips both Select and ToList, so
                    // the result's Processors is null rather than an empty list. A source list of
                    // 8 entries yields a new list of 8 ProcessorPerformance objects in the same
                    // order. A null element inside the list would throw when its Name is read.
                    // CurrentClockSpeedMHz is copied unchanged.
                    return new CpuDynamicData()
                    {
                        Processors = cpu.Processors?.Select(s => new ProcessorPerformance()
                        {
                            Name = s.Name,
                            PercentC1Time = s.PercentC1Time,
                            PercentC2Time = s.PercentC2Time,
                            PercentC3Time = s.PercentC3Time,
                            PercentIdleTime = s.PercentIdleTime,
                            PercentProcessorTime = s.PercentProcessorTime
                        }).ToList(),
                        CurrentClockSpeedMHz = cpu.CurrentClockSpeedMHz,
                    };

                // Location is translated by calling Enum.Parse on the source member's name. The
                // two enums must share member names, but their numeric values may differ: if
                // source member X has value 2 and target member X has value 5, the result holds 5.
                // A name missing from ThermalLocation makes Enum.Parse throw ArgumentException,
                // which ends the conversion. A source value with no name formats as digits, which
                // Enum.Parse accepts and passes through as that number.
                case RalveZa.DthProxy.Interfaces.DtpProxy.ThermalInfo thermalInfo:
                    return new ThermalInfo()
                        {
                            Description = thermalInfo.Description,
                            Location = (ThermalLocation)Enum.Parse(typeof(ThermalLocation), thermalInfo.Location.ToString()),
                            TemperatureInCelsius = thermalInfo.TemperatureInCelsius
                        };

                // This is a straight member-for-member copy with no unit conversion.
                // FreeMemoryInKiloBytes stays in kilobytes and AvailableMemoryInBytes stays in
                // bytes, exactly as the proxy reported them. The two per-second rates are likewise
                // passed on as they are.
                case RalveZa.DthProxy.Interfaces.DtpProxy.MemoryDynamicInfo memoryDynamicInfo:
                    return new MemoryDynamicInfo()
                        {
                            FreeMemoryInKiloBytes = memoryDynamicInfo.FreeMemoryInKiloBytes,
                            AvailableMemoryInBytes = memoryDynamicInfo.AvailableMemoryInBytes,
                            PagesPerSecond = memoryDynamicInfo.PagesPerSecond,
                            PageFaultsPerSecond = memoryDynamicInfo.PageFaultsPerSecond
                        };

                // Each percentage, total, rate and average is copied as reported, and nothing is
                // recomputed. ByteReadPerSecInMB, for example, is not derived from ByteReadInMB
                // here, so the two can disagree if the proxy's values do.
                case RalveZa.DthProxy.Interfaces.DtpProxy.PhysicalDiskDynamicInfo phDisk:
                    return new PhysicalDiskDynamicInfo()
                        {
                            IdleTimePercentage = phDisk.IdleTimePercentage,
                            ReadTimePercentage = phDisk.ReadTimePercentage,
                            WriteTimePercentage = phDisk.WriteTimePercentage,
                            ByteReadInMB = phDisk.ByteReadInMB,
                            ByteWriteInMB = phDisk.ByteWriteInMB,
                            ByteReadPerSecInMB = phDisk.ByteReadPerSecInMB,
                            ByteWritePerSecInMB = phDisk.ByteWritePerSecInMB,
                            AvgDiskMSPerRead = phDisk.AvgDiskMSPerRead,
                            AvgDiskMSPerWrite = phDisk.AvgDiskMSPerWrite
                        };

                // Each SMART attribute becomes null when the proxy's attribute is null. Otherwise
                // it becomes a new SmartAttributeDetail built from four values passed by position
                // as RawValue, Normal, Worst and Threshold. Every attribute uses that same
                // argument order. Swapping two arguments would still compile whenever their types
                // agree, and would quietly exchange the values.
                case RalveZa.DthProxy.Interfaces.DtpProxy.SmartDynamicInfo smartDynamicInfo:
                    // Name is assigned directly. Every attribute member after it follows the same
                    // null-or-new pattern, so a drive that reports only some attributes yields an
                    // object whose other attribute members are null. A new attribute needs its own
                    // line in this initializer; otherwise it stays at its default.
                    return new SmartDynamicInfo()
                        {
                            Name = smartDynamicInfo.Name,
                            RawReadErrorRate = smartDynamicInfo.RawReadErrorRate == null ? null : new SmartAttributeDetail(smartDynamicInfo.RawReadErrorRate.RawValue, smartDynamicInfo.RawReadErrorRate.Normal,
                                smartDynamicInfo.RawReadErrorRate.Worst, smartDynamicInfo.RawReadErrorRate.Threshold),
                            SpinUpTime = smartDynamicInfo.SpinUpTime == null ? null : new SmartAttributeDetail(smartDynamicInfo.SpinUpTime.RawValue, smartDynamicInfo.SpinUpTime.Normal,
                                smartDynamicInfo.SpinUpTime.Worst, smartDynamicInfo.SpinUpTime.Threshold),
                            StartStopCount = smartDynamicInfo.StartStopCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.StartStopCount.RawValue, smartDynamicInfo.StartStopCount.Normal,
                                smartDynamicInfo.StartStopCount.Worst, smartDynamicInfo.StartStopCount.Threshold),
                            ReallocSectorCount = smartDynamicInfo.ReallocSectorCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.ReallocSectorCount.RawValue,
                                smartDynamicInfo.ReallocSectorCount.Normal, smartDynamicInfo.ReallocSectorCount.Worst, smartDynamicInfo.ReallocSectorCount.Threshold),
                            SeekErrorRate = smartDynamicInfo.SeekErrorRate == null ? null : new SmartAttributeDetail(smartDynamicInfo.SeekErrorRate.RawValue, smartDynamicInfo.SeekErrorRate.Normal,
                                smartDynamicInfo.SeekErrorRate.Worst, smartDynamicInfo.SeekErrorRate.Threshold),
                            PowerOnHour = smartDynamicInfo.PowerOnHour == null ? null : new SmartAttributeDetail(smartDynamicInfo.PowerOnHour.RawValue, smartDynamicInfo.PowerOnHour.Normal,
                                smartDynamicInfo.PowerOnHour.Worst, smartDynamicInfo.PowerOnHour.Threshold),
                            SpinRetryCount = smartDynamicInfo.SpinRetryCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.SpinRetryCount.RawValue,
                                smartDynamicInfo.SpinRetryCount.Normal, smartDynamicInfo.SpinRetryCount.Worst, smartDynamicInfo.SpinRetryCount.Threshold),
                            RecalibrationRetries = smartDynamicInfo.RecalibrationRetries == null ? null : new SmartAttributeDetail(smartDynamicInfo.RecalibrationRetries.RawValue,
                                smartDynamicInfo.RecalibrationRetries.Normal, smartDynamicInfo.RecalibrationRetries.Worst, smartDynamicInfo.RecalibrationRetries.Threshold),
                            PowerCycleCount = smartDynamicInfo.PowerCycleCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.PowerCycleCount.RawValue,
                                smartDynamicInfo.PowerCycleCount.Normal, smartDynamicInfo.PowerCycleCount.Worst, smartDynamicInfo.PowerCycleCount.Threshold),
                            ProgramFailCount = smartDynamicInfo.ProgramFailCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.ProgramFailCount.RawValue,
                                smartDynamicInfo.ProgramFailCount.Normal, smartDynamicInfo.ProgramFailCount.Worst, smartDynamicInfo.ProgramFailCount.Threshold),
                            EraseFailCount = smartDynamicInfo.EraseFailCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.EraseFailCount.RawValue,
                                smartDynamicInfo.EraseFailCount.Normal, smartDynamicInfo.EraseFailCount.Worst, smartDynamicInfo.EraseFailCount.Threshold),
                            WearLevelingCount = smartDynamicInfo.WearLevelingCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.WearLevelingCount.RawValue,
                                smartDynamicInfo.WearLevelingCount.Normal, smartDynamicInfo.WearLevelingCount.Worst, smartDynamicInfo.WearLevelingCount.Threshold),
                            UsedReservedBlockCount = smartDynamicInfo.UsedReservedBlockCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.UsedReservedBlockCount.RawValue,
                                smartDynamicInfo.UsedReservedBlockCount.Normal, smartDynamicInfo.UsedReservedBlockCount.Worst, smartDynamicInfo.UsedReservedBlockCount.Threshold),
                            UsedReservedBlockCountTotal = smartDynamicInfo.UsedReservedBlockCountTotal == null ? null : new SmartAttributeDetail(smartDynamicInfo.UsedReservedBlockCountTotal.RawValue,
                                smartDynamicInfo.UsedReservedBlockCountTotal.Normal, smartDynamicInfo.UsedReservedBlockCountTotal.Worst, smartDynamicInfo.UsedReservedBlockCountTotal.Threshold),
                            UnusedReservedBlockCount = smartDynamicInfo.UnusedReservedBlockCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.UnusedReservedBlockCount.RawValue,
                                smartDynamicInfo.UnusedReservedBlockCount.Normal, smartDynamicInfo.UnusedReservedBlockCount.Worst, smartDynamicInfo.UnusedReservedBlockCount.Threshold),
                            ProgramFailCountTotal = smartDynamicInfo.ProgramFailCountTotal == null ? null : new SmartAttributeDetail(smartDynamicInfo.ProgramFailCountTotal.RawValue,
                                smartDynamicInfo.ProgramFailCountTotal.Normal, smartDynamicInfo.ProgramFailCountTotal.Worst, smartDynamicInfo.ProgramFailCountTotal.Threshold),
                            EraseFailCountTotal = smartDynamicInfo.EraseFailCountTotal == null ? null : new SmartAttributeDetail(smartDynamicInfo.EraseFailCountTotal.RawValue,
                                smartDynamicInfo.EraseFailCountTotal.Normal, smartDynamicInfo.EraseFailCountTotal.Worst, smartDynamicInfo.EraseFailCountTotal.Threshold),
                            UncorrectableErrorCount = smartDynamicInfo.UncorrectableErrorCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.UncorrectableErrorCount.RawValue,
                                smartDynamicInfo.UncorrectableErrorCount.Normal, smartDynamicInfo.UncorrectableErrorCount.Worst, smartDynamicInfo.UncorrectableErrorCount.Threshold),
                            ShockEvent = smartDynamicInfo.ShockEvent == null ? null : new SmartAttributeDetail(smartDynamicInfo.ShockEvent.RawValue, smartDynamicInfo.ShockEvent.Normal,
                                smartDynamicInfo.ShockEvent.Worst, smartDynamicInfo.ShockEvent.Threshold),
                            EmergencyRetractCount = smartDynamicInfo.EmergencyRetractCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.EmergencyRetractCount.RawValue,
                                smartDynamicInfo.EmergencyRetractCount.Normal, smartDynamicInfo.EmergencyRetractCount.Worst, smartDynamicInfo.EmergencyRetractCount.Threshold),
                            LoadUnloadCycleCount = smartDynamicInfo.LoadUnloadCycleCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.LoadUnloadCycleCount.RawValue,
                                smartDynamicInfo.LoadUnloadCycleCount.Normal, smartDynamicInfo.LoadUnloadCycleCount.Worst, smartDynamicInfo.LoadUnloadCycleCount.Threshold),
                            Temperature = smartDynamicInfo.Temperature == null ? null : new SmartAttributeDetail(smartDynamicInfo.Temperature.RawValue, smartDynamicInfo.Temperature.Normal,
                                smartDynamicInfo.Temperature.Worst, smartDynamicInfo.Temperature.Threshold),
                            EccRate = smartDynamicInfo.EccRate == null ? null : new SmartAttributeDetail(smartDynamicInfo.EccRate.RawValue, smartDynamicInfo.EccRate.Normal,
                                smartDynamicInfo.EccRate.Worst, smartDynamicInfo.EccRate.Threshold),
                            ReallocationEventCount = smartDynamicInfo.ReallocationEventCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.ReallocationEventCount.RawValue,
                                smartDynamicInfo.ReallocationEventCount.Normal, smartDynamicInfo.ReallocationEventCount.Worst, smartDynamicInfo.ReallocationEventCount.Threshold),
                            CurrentPendingSectorCount = smartDynamicInfo.CurrentPendingSectorCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.CurrentPendingSectorCount.RawValue,
                                smartDynamicInfo.CurrentPendingSectorCount.Normal, smartDynamicInfo.CurrentPendingSectorCount.Worst, smartDynamicInfo.CurrentPendingSectorCount.Threshold),
                            UncorrectableSectorCount = smartDynamicInfo.UncorrectableSectorCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.UncorrectableSectorCount.RawValue,
                                smartDynamicInfo.UncorrectableSectorCount.Normal, smartDynamicInfo.UncorrectableSectorCount.Worst, smartDynamicInfo.UncorrectableSectorCount.Threshold),
                            CRCErrorCount = smartDynamicInfo.CRCErrorCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.CRCErrorCount.RawValue, smartDynamicInfo.CRCErrorCount.Normal,
                                smartDynamicInfo.CRCErrorCount.Worst, smartDynamicInfo.CRCErrorCount.Threshold),
                            WriteErrorRate = smartDynamicInfo.WriteErrorRate == null ? null : new SmartAttributeDetail(smartDynamicInfo.WriteErrorRate.RawValue, smartDynamicInfo.WriteErrorRate.Normal,
                                smartDynamicInfo.WriteErrorRate.Worst, smartDynamicInfo.WriteErrorRate.Threshold),
                            ProgramEraseCycleCount = smartDynamicInfo.ProgramEraseCycleCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.ProgramEraseCycleCount.RawValue,
                                smartDynamicInfo.ProgramEraseCycleCount.Normal, smartDynamicInfo.ProgramEraseCycleCount.Worst, smartDynamicInfo.ProgramEraseCycleCount.Threshold),
                            HeadFlyingHours = smartDynamicInfo.HeadFlyingHours == null ? null : new SmartAttributeDetail(smartDynamicInfo.HeadFlyingHours.RawValue,
                                smartDynamicInfo.HeadFlyingHours.Normal, smartDynamicInfo.HeadFlyingHours.Worst, smartDynamicInfo.HeadFlyingHours.Threshold),
                            TotalBlocksRead = smartDynamicInfo.TotalBlocksRead == null ? null : new SmartAttributeDetail(smartDynamicInfo.TotalBlocksRead.RawValue,
                                smartDynamicInfo.TotalBlocksRead.Normal, smartDynamicInfo.TotalBlocksRead.Worst, smartDynamicInfo.TotalBlocksRead.Threshold),
                            TotalBlocksWritten = smartDynamicInfo.TotalBlocksWritten == null ? null : new SmartAttributeDetail(smartDynamicInfo.TotalBlocksWritten.RawValue,
                                smartDynamicInfo.TotalBlocksWritten.Normal, smartDynamicInfo.TotalBlocksWritten.Worst, smartDynamicInfo.TotalBlocksWritten.Threshold),
                            FreeFallCount = smartDynamicInfo.FreeFallCount == null ? null : new SmartAttributeDetail(smartDynamicInfo.FreeFallCount.RawValue, smartDynamicInfo.FreeFallCount.Normal,
                                smartDynamicInfo.FreeFallCount.Worst, smartDynamicInfo.FreeFallCount.Threshold)
                        };

                // Unlike most cases, this one builds its result in statements. An empty
                // SmartNvmeInfo is created, and then its two sub-objects are attached one by one.
                // HealthInfo and CustomizedHealthInfo are each null whenever the proxy's member is
                // null. A source with only HealthInfo therefore yields a filled HealthInfo and a
                // null CustomizedHealthInfo.
                case RalveZa.DthProxy.Interfaces.DtpProxy.SmartNvmeInfo smartNvmeInfo:
                    // A local declared in a case section is scoped to the whole switch block, not
                    // just this section. No other case can declare another local named ret, or set
                    // as used further down.
                    SmartNvmeInfo ret = new SmartNvmeInfo();
                    // Inside HealthInfo, the counters, times and sensor readings are copied as
                    // they are. The two nested warning objects, CriticalWarning and
                    // EnduranceGroupCriticalWarningSummary, each get their own null guard. A
                    // HealthInfo whose CriticalWarning is null still converts, producing an
                    // NvmeHealthInfo with a null CriticalWarning.
                    ret.HealthInfo = smartNvmeInfo.HealthInfo == null ? null : new NvmeHealthInfo()
                    {
                        CompositeTemperature = smartNvmeInfo.HealthInfo.CompositeTemperature,
                        AvailableSpare = smartNvmeInfo.HealthInfo.AvailableSpare,
                        AvailableSpareThreshold = smartNvmeInfo.HealthInfo.AvailableSpareThreshold,
                        PercentageUsed = smartNvmeInfo.HealthInfo.PercentageUsed,
                        DataUnitRead = smartNvmeInfo.HealthInfo.DataUnitRead,
                        DataUnitWritten = smartNvmeInfo.HealthInfo.DataUnitWritten,
                        HostReadCommands = smartNvmeInfo.HealthInfo.HostReadCommands,
                        HostWrittenCommands = smartNvmeInfo.HealthInfo.HostWrittenCommands,
                        ControllerBusyTime = smartNvmeInfo.HealthInfo.ControllerBusyTime,
                        PowerCycles = smartNvmeInfo.HealthInfo.PowerCycles,
                        PowerOnHours = smartNvmeInfo.HealthInfo.PowerOnHours,
                        UnsafeShutdowns = smartNvmeInfo.HealthInfo.UnsafeShutdowns,
                        MediaAndDataIntegrityErrors = smartNvmeInfo.HealthInfo.MediaAndDataIntegrityErrors,
                        NumberOfErrorInfoLogEntries = smartNvmeInfo.HealthInfo.NumberOfErrorInfoLogEntries,
                        WarningCompositeTemperatureTime = smartNvmeInfo.HealthInfo.WarningCompositeTemperatureTime,
                        CriticalCompositeTemperatureTime = smartNvmeInfo.HealthInfo.CriticalCompositeTemperatureTime,
                        TemperatureSensor1 = smartNvmeInfo.HealthInfo.TemperatureSensor1,
                        TemperatureSensor2 = smartNvmeInfo.HealthInfo.TemperatureSensor2,
                        TemperatureSensor3 = smartNvmeInfo.HealthInfo.TemperatureSensor3,
                        TemperatureSensor4 = smartNvmeInfo.HealthInfo.TemperatureSensor4,
                        TemperatureSensor5 = smartNvmeInfo.HealthInfo.TemperatureSensor5,
                        TemperatureSensor6 = smartNvmeInfo.HealthInfo.TemperatureSensor6,
                        TemperatureSensor7 = smartNvmeInfo.HealthInfo.TemperatureSensor7,
                        TemperatureSensor8 = smartNvmeInfo.HealthInfo.TemperatureSensor8,
                        ThermalMgmtTemperature1TransitionCount = smartNvmeInfo.HealthInfo.ThermalMgmtTemperature1TransitionCount,
                        ThermalMgmtTemperature2TransitionCount = smartNvmeInfo.HealthInfo.ThermalMgmtTemperature2TransitionCount,
                        TotalTimeForThermalMgmtTemperature1 = smartNvmeInfo.HealthInfo.TotalTimeForThermalMgmtTemperature1,
                        TotalTimeForThermalMgmtTemperature2 = smartNvmeInfo.HealthInfo.TotalTimeForThermalMgmtTemperature2,
                        CriticalWarning = smartNvmeInfo.HealthInfo.CriticalWarning == null ? null : new NvmeCriticalWarning()
                        {
                            LowAvailableSpace = smartNvmeInfo.HealthInfo.CriticalWarning.LowAvailableSpace,
                            OutOfTemperatureThreshold = smartNvmeInfo.HealthInfo.CriticalWarning.OutOfTemperatureThreshold,
                            DegradedReliability = smartNvmeInfo.HealthInfo.CriticalWarning.DegradedReliability,
                            ReadOnly = smartNvmeInfo.HealthInfo.CriticalWarning.ReadOnly,
                            FailedVolatileMemoryBackupDevice = smartNvmeInfo.HealthInfo.CriticalWarning.FailedVolatileMemoryBackupDevice,
                            UnreliablePersistentMemoryRegion = smartNvmeInfo.HealthInfo.CriticalWarning.UnreliablePersistentMemoryRegion
                        },
                        EnduranceGroupCriticalWarningSummary = smartNvmeInfo.HealthInfo.EnduranceGroupCriticalWarningSummary == null ? null : new NvmeEnduranceGroupCriticalWarningSummary()
                        {
                            LowAvailableSpareCapacity = smartNvmeInfo.HealthInfo.EnduranceGroupCriticalWarningSummary.LowAvailableSpareCapacity,
                            DegradedReliability = smartNvmeInfo.HealthInfo.EnduranceGroupCriticalWarningSummary.DegradedReliability,
                            ReadOnly = smartNvmeInfo.HealthInfo.EnduranceGroupCriticalWarningSummary.ReadOnly
                        }
                    };
                    // This assignment reads only CustomizedHealthInfo, while the one above reads
                    // only HealthInfo. Their order therefore has no effect on the result. Its
                    // counters and temperatures are copied unchanged, with no null guard needed
                    // below this level.
                    ret.CustomizedHealthInfo = smartNvmeInfo.CustomizedHealthInfo == null ? null : new NvmeCustomizedHealthInfo
                    {
                        WearLevelingCount = smartNvmeInfo.CustomizedHealthInfo.WearLevelingCount,
                        UsedReservedBlockCountWorstCaseComponent = smartNvmeInfo.CustomizedHealthInfo.UsedReservedBlockCountWorstCaseComponent,
                        UsedReservedBlockCountSsdTotal = smartNvmeInfo.CustomizedHealthInfo.UsedReservedBlockCountSsdTotal,
                        ReservedBlockCountSsdTotal = smartNvmeInfo.CustomizedHealthInfo.ReservedBlockCountSsdTotal,
                        MinimumTemperature = smartNvmeInfo.CustomizedHealthInfo.MinimumTemperature,
                        MaximumTemperature = smartNvmeInfo.CustomizedHealthInfo.MaximumTemperature,
                        TotalDataWrittenByController = smartNvmeInfo.CustomizedHealthInfo.TotalDataWrittenByController,
                        AccumulatedHostActiveIdleCounter = smartNvmeInfo.CustomizedHealthInfo.AccumulatedHostActiveIdleCounter,
                        AccumulatedNonOperationalPowerStateCounter = smartNvmeInfo.CustomizedHealthInfo.AccumulatedNonOperationalPowerStateCounter,
                        AbnormalInputVccVoltageCounter = smartNvmeInfo.CustomizedHealthInfo.AbnormalInputVccVoltageCounter
                    };
                        // The return ends this switch section. C# forbids falling through to the
                        // next case label, so the section must end with a jump such as this
                        // return.
                        return ret;

                // Frequencies stay in kilohertz and memory sizes in megabytes, as the proxy
                // reported them. For example, a CurrentGpuFrequencyInKhz of 1500000 is passed on
                // unchanged, not as 1500. The utilization and fan values are likewise copied
                // without rescaling.
                case RalveZa.DthProxy.Interfaces.DtpProxy.NvidiaGraphicDynamicInfo nGpu:
                    return new NvidiaGraphicDynamicInfo()
                        {
                            AvailableMemoryMb = nGpu.AvailableMemoryMb,
                            TotalMemoryMb = nGpu.TotalMemoryMb,
                            GpuUtilization = nGpu.GpuUtilization,
                            MemUtilization = nGpu.MemUtilization,
                            EngineUtilization = nGpu.EngineUtilization,
                            BusUtilization = nGpu.BusUtilization,
                            FanSpeedPercent = nGpu.FanSpeedPercent,
                            CurrentGpuFrequencyInKhz = nGpu.CurrentGpuFrequencyInKhz,
                            BaseGpuFrequencyInKhz = nGpu.BaseGpuFrequencyInKhz,
                            CurrentMemoryFrequencyInKhz = nGpu.CurrentMemoryFrequencyInKhz,
                            BaseMemoryFrequencyInKhz = nGpu.BaseMemoryFrequencyInKhz,
                            TemperatureCelsius = nGpu.TemperatureCelsius
                        };

                // This graphics case also copies Name and Index, which the case above has no
                // counterpart for. Its Usage, Temperature and FanPercentage values are copied
                // without unit or scale change, and its four frequencies stay in kilohertz.
                case RalveZa.DthProxy.Interfaces.DtpProxy.AmdGraphicDynamicInfo aGpu:
                    return new AmdGraphicDynamicInfo()
                        {
                            Name = aGpu.Name,
                            Index = aGpu.Index,
                            Usage = aGpu.Usage,
                            FanPercentage = aGpu.FanPercentage,
                            Temperature = aGpu.Temperature,
                            BaseGpuFrequencyInKhz = aGpu.BaseGpuFrequencyInKhz,
                            CurrentGpuFrequencyInKhz = aGpu.CurrentGpuFrequencyInKhz,
                            BaseMemoryFrequencyInKhz = aGpu.BaseMemoryFrequencyInKhz,
                            CurrentMemoryFrequencyInKhz = aGpu.CurrentMemoryFrequencyInKhz
                        };

                // Session counts for each duration band are copied band by band. The converter
                // does not check that the bands add up to NumberOfBatterySession, or that
                // HoursOnAc and HoursOnBattery add up to HoursOn. Whatever the proxy computed
                // passes through.
                case RalveZa.DthProxy.Interfaces.DtpProxy.BatterySessionAnalysis batterySessionAnalysis:
                    return new BatterySessionAnalysis()
                        {
                            HoursOn = batterySessionAnalysis.HoursOn,
                            HoursOnAc = batterySessionAnalysis.HoursOnAc,
                            HoursOnBattery = batterySessionAnalysis.HoursOnBattery,
                            NumberOfAcInsertion = batterySessionAnalysis.NumberOfAcInsertion,
                            NumberOfBatteryInsertion = batterySessionAnalysis.NumberOfBatteryInsertion,
                            NumberOfBatterySession = batterySessionAnalysis.NumberOfBatterySession,
                            BatterySession0To30Mins = batterySessionAnalysis.BatterySession0To30Mins,
                            BatterySession31MinsTo1Hr = batterySessionAnalysis.BatterySession31MinsTo1Hr,
                            BatterySession1HrTo2Hrs = batterySessionAnalysis.BatterySession1HrTo2Hrs,
                            BatterySession2HrsTo3Hrs = batterySessionAnalysis.BatterySession2HrsTo3Hrs,
                            BatterySession3HrsTo4Hrs = batterySessionAnalysis.BatterySession3HrsTo4Hrs,
                            BatterySession4HrsTo6Hrs = batterySessionAnalysis.BatterySession4HrsTo6Hrs,
                            BatterySession6HrsTo8Hrs = batterySessionAnalysis.BatterySession6HrsTo8Hrs,
                            BatterySession8HrsTo12Hrs = batterySessionAnalysis.BatterySession8HrsTo12Hrs,
                            BatterySessionGreaterThanOrEqualTo12Hrs = batterySessionAnalysis.BatterySessionGreaterThanOrEqualTo12Hrs
                        };

                // CpuAnalysis nests several levels: a whole-processor summary with its own
                // statistics block, a list of logical processors each with an optional statistics
                // block, and a throttle statistics block. NumericalStatistics is rebuilt the same
                // way here and in the memory and system-performance cases. A member added to
                // NumericalStatistics must therefore be copied in each place it is built.
                case RalveZa.DthProxy.Interfaces.DtpProxy.CpuAnalysis cpuAnalysis:
                    // Each Mode is copied into a new list with ToList, so the result does not
                    // share the proxy's collection. A null Mode stays null rather than becoming an
                    // empty list. For LogicalProcessors, the explicit null check and the ?. after
                    // it both give null for a null source, so either guard alone would give the
                    // same result.
                    return new CpuAnalysis()
                        {
                            TotalPhysicalProcessor = cpuAnalysis.TotalPhysicalProcessor == null ? null : new TotalPhysicalProcessor()
                            {
                                UsageStatistics = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics == null ? null : new NumericalStatistics()
                                {
                                    Average = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.Average,
                                    Maximum = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.Maximum,
                                    Minimum = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.Minimum,
                                    StandardDeviation = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.StandardDeviation,
                                    Latest = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.Latest,
                                    Mode = cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.Mode == null ? null : (cpuAnalysis.TotalPhysicalProcessor.UsageStatistics.Mode.ToList())
                                },
                                C0StatePercentageAverage = cpuAnalysis.TotalPhysicalProcessor.C0StatePercentageAverage,
                                C1StatePercentageAverage = cpuAnalysis.TotalPhysicalProcessor.C1StatePercentageAverage,
                                C2StatePercentageAverage = cpuAnalysis.TotalPhysicalProcessor.C2StatePercentageAverage,
                                C3StatePercentageAverage = cpuAnalysis.TotalPhysicalProcessor.C3StatePercentageAverage,
                                Usage0InPct = cpuAnalysis.TotalPhysicalProcessor.Usage0InPct,
                                Usage1To20InPct = cpuAnalysis.TotalPhysicalProcessor.Usage1To20InPct,
                                Usage21To40InPct = cpuAnalysis.TotalPhysicalProcessor.Usage21To40InPct,
                                Usage41To60InPct = cpuAnalysis.TotalPhysicalProcessor.Usage41To60InPct,
                                Usage61To80InPct = cpuAnalysis.TotalPhysicalProcessor.Usage61To80InPct,
                                Usage81To100InPct = cpuAnalysis.TotalPhysicalProcessor.Usage81To100InPct

                            },
                            LogicalProcessors = cpuAnalysis.LogicalProcessors == null ? null :
                            cpuAnalysis.LogicalProcessors?.Select(s => new LogicalProcessor()
                            {
                                Name = s.Name,
                                AverageCpuUsed = s.AverageCpuUsed,
                                UsageStatistics = s.UsageStatistics == null ? null : new NumericalStatistics()
                                {
                                    Average = s.UsageStatistics.Average,
                                    Maximum = s.UsageStatistics.Maximum,
                                    Minimum = s.UsageStatistics.Minimum,
                                    StandardDeviation = s.UsageStatistics.StandardDeviation,
                                    Latest = s.UsageStatistics.Latest,
                                    Mode = s.UsageStatistics.Mode == null ? null : s.UsageStatistics.Mode.ToList()
                                }
                            }).ToList(),
                            ThrottleStatistics = cpuAnalysis.ThrottleStatistics == null ? null : new NumericalStatistics()
                            {
                                Average = cpuAnalysis.ThrottleStatistics.Average,
                                Maximum = cpuAnalysis.ThrottleStatistics.Maximum,
                                Minimum = cpuAnalysis.ThrottleStatistics.Minimum,
                                StandardDeviation = cpuAnalysis.ThrottleStatistics.StandardDeviation,
                                Latest = cpuAnalysis.ThrottleStatistics.Latest,
                                Mode = cpuAnalysis.ThrottleStatistics.Mode == null ? null : cpuAnalysis.ThrottleStatistics.Mode.ToList()
                            },
                            Throttle0InPct = cpuAnalysis.Throttle0InPct,
                            Throttle1To25InPct = cpuAnalysis.Throttle1To25InPct,
                            Throttle26To50InPct = cpuAnalysis.Throttle26To50InPct,
                            Throttle51To75InPct = cpuAnalysis.Throttle51To75InPct,
                            Throttle76To100InPct = cpuAnalysis.Throttle76To100InPct
                        };

                // PQL and ThreadCount are each rebuilt only when present in the source. When the
                // Statistics inside PQL is missing, that block stays null, but the percentage
                // buckets of PQL, from length 0 up to above 20, are still copied one by one.
                case RalveZa.DthProxy.Interfaces.DtpProxy.OsSystemPerfAnalysis osSystemPerfAnalysis:
                    // ThreadCount also gets its own StandardDeviation, taken from
                    // Statistics.StandardDeviation and cast to double?. It is null when Statistics
                    // is null. For example, with a source Statistics.StandardDeviation of 3.2,
                    // both ThreadCount.StandardDeviation and
                    // ThreadCount.Statistics.StandardDeviation end up 3.2.
                    return new OsSystemPerfAnalysis()
                        {
                            PQL = osSystemPerfAnalysis.PQL == null ? null : new ProcessQueueLength()
                            {
                                Statistics = osSystemPerfAnalysis.PQL.Statistics == null ? null : new NumericalStatistics()
                                {
                                    Average = osSystemPerfAnalysis.PQL.Statistics.Average,
                                    Maximum = osSystemPerfAnalysis.PQL.Statistics.Maximum,
                                    Minimum = osSystemPerfAnalysis.PQL.Statistics.Minimum,
                                    StandardDeviation = osSystemPerfAnalysis.PQL.Statistics.StandardDeviation,
                                    Latest = osSystemPerfAnalysis.PQL.Statistics.Latest,
                                    Mode = osSystemPerfAnalysis.PQL.Statistics.Mode == null ? null : osSystemPerfAnalysis.PQL.Statistics.Mode.ToList()
                                },
                                Length0InPct = osSystemPerfAnalysis.PQL.Length0InPct,
                                Length1InPct = osSystemPerfAnalysis.PQL.Length1InPct,
                                Length2InPct = osSystemPerfAnalysis.PQL.Length2InPct,
                                Length3InPct = osSystemPerfAnalysis.PQL.Length3InPct,
                                Length4InPct = osSystemPerfAnalysis.PQL.Length4InPct,
                                Length5InPct = osSystemPerfAnalysis.PQL.Length5InPct,
                                Length6To10InPct = osSystemPerfAnalysis.PQL.Length6To10InPct,
                                Length11To20InPct = osSystemPerfAnalysis.PQL.Length11To20InPct,
                                LengthGT20InPct = osSystemPerfAnalysis.PQL.LengthGT20InPct
                            },
                            ThreadCount = osSystemPerfAnalysis.ThreadCount == null ? null : new ThreadCount()
                            {
                                Statistics = osSystemPerfAnalysis.ThreadCount.Statistics == null ? null : new NumericalStatistics()
                                {
                                    Average = osSystemPerfAnalysis.ThreadCount.Statistics.Average,
                                    Maximum = osSystemPerfAnalysis.ThreadCount.Statistics.Maximum,
                                    Minimum = osSystemPerfAnalysis.ThreadCount.Statistics.Minimum,
                                    StandardDeviation = osSystemPerfAnalysis.ThreadCount.Statistics.StandardDeviation,
                                    Latest = osSystemPerfAnalysis.ThreadCount.Statistics.Latest,
                                    Mode = osSystemPerfAnalysis.ThreadCount.Statistics.Mode == null ? null : osSystemPerfAnalysis.ThreadCount.Statistics.Mode.ToList()
                                },
                                StandardDeviation = osSystemPerfAnalysis.ThreadCount.Statistics?.StandardDeviation == null ? null : (double?)osSystemPerfAnalysis.ThreadCount.Statistics.StandardDeviation
                            }
                        };

                // Free and Available share the MemoryInPct layout: twelve 256 MB buckets from 0 to
                // 3072 MB, plus one bucket above 3072 MB. Each is rebuilt separately from its own
                // source, so either can be null on its own. PagesPerSecondInPct is copied as a
                // single value, while PagesPerSecond and UsageInPct are full statistics blocks
                // with the same Mode handling as elsewhere.
                case RalveZa.DthProxy.Interfaces.DtpProxy.MemoryAnalysis memoryAnalysis:
                    return new MemoryAnalysis()
                        {
                            Free = memoryAnalysis.Free == null ? null : new MemoryInPct()
                            {
                                Memory0To256MbInPct = memoryAnalysis.Free.Memory0To256MbInPct,
                                Memory256To512MbInPct = memoryAnalysis.Free.Memory256To512MbInPct,
                                Memory512To768MbInPct = memoryAnalysis.Free.Memory512To768MbInPct,
                                Memory768To1024MbInPct = memoryAnalysis.Free.Memory768To1024MbInPct,
                                Memory1024To1280MbInPct = memoryAnalysis.Free.Memory1024To1280MbInPct,
                                Memory1280To1536MbInPct = memoryAnalysis.Free.Memory1280To1536MbInPct,
                                Memory1536To1792MbInPct = memoryAnalysis.Free.Memory1536To1792MbInPct,
                                Memory1792To2048MbInPct = memoryAnalysis.Free.Memory1792To2048MbInPct,
                                Memory2048To2304MbInPct = memoryAnalysis.Free.Memory2048To2304MbInPct,
                                Memory2304To2560MbInPct = memoryAnalysis.Free.Memory2304To2560MbInPct,
                                Memory2560To2816MbInPct = memoryAnalysis.Free.Memory2560To2816MbInPct,
                                Memory2816To3072MbInPct = memoryAnalysis.Free.Memory2816To3072MbInPct,
                                MemoryGT3072MbInPct = memoryAnalysis.Free.MemoryGT3072MbInPct
                            },
                            Available = memoryAnalysis.Available == null ? null : new MemoryInPct()
                            {
                                Memory0To256MbInPct = memoryAnalysis.Available.Memory0To256MbInPct,
                                Memory256To512MbInPct = memoryAnalysis.Available.Memory256To512MbInPct,
                                Memory512To768MbInPct = memoryAnalysis.Available.Memory512To768MbInPct,
                                Memory768To1024MbInPct = memoryAnalysis.Available.Memory768To1024MbInPct,
                                Memory1024To1280MbInPct = memoryAnalysis.Available.Memory1024To1280MbInPct,
                                Memory1280To1536MbInPct = memoryAnalysis.Available.Memory1280To1536MbInPct,
                                Memory1536To1792MbInPct = memoryAnalysis.Available.Memory1536To1792MbInPct,
                                Memory1792To2048MbInPct = memoryAnalysis.Available.Memory1792To2048MbInPct,
                                Memory2048To2304MbInPct = memoryAnalysis.Available.Memory2048To2304MbInPct,
                                Memory2304To2560MbInPct = memoryAnalysis.Available.Memory2304To2560MbInPct,
                                Memory2560To2816MbInPct = memoryAnalysis.Available.Memory2560To2816MbInPct,
                                Memory2816To3072MbInPct = memoryAnalysis.Available.Memory2816To3072MbInPct,
                                MemoryGT3072MbInPct = memoryAnalysis.Available.MemoryGT3072MbInPct
                            },
                            PagesPerSecond = memoryAnalysis.PagesPerSecond == null ? null : new NumericalStatistics()
                            {
                                Average = memoryAnalysis.PagesPerSecond.Average,
                                Maximum = memoryAnalysis.PagesPerSecond.Maximum,
                                Minimum = memoryAnalysis.PagesPerSecond.Minimum,
                                StandardDeviation = memoryAnalysis.PagesPerSecond.StandardDeviation,
                                Latest = memoryAnalysis.PagesPerSecond.Latest,
                                Mode = memoryAnalysis.PagesPerSecond.Mode == null ? null : memoryAnalysis.PagesPerSecond.Mode.ToList()
                            },
                            PagesPerSecondInPct = memoryAnalysis.PagesPerSecondInPct,
                            UsageInPct = memoryAnalysis.UsageInPct == null ? null : new NumericalStatistics()
                            {
                                Average = memoryAnalysis.UsageInPct.Average,
                                Maximum = memoryAnalysis.UsageInPct.Maximum,
                                Minimum = memoryAnalysis.UsageInPct.Minimum,
                                StandardDeviation = memoryAnalysis.UsageInPct.StandardDeviation,
                                Latest = memoryAnalysis.UsageInPct.Latest,
                                Mode = memoryAnalysis.UsageInPct.Mode == null ? null : memoryAnalysis.UsageInPct.Mode.ToList()
                            }
                        };

                // Unlike the dynamic disk case above, this case has no per-second rates; only
                // averages and totals are carried. The totals stay in megabytes and the averages
                // in milliseconds per operation, copied without rescaling.
                case RalveZa.DthProxy.Interfaces.DtpProxy.PhysicalDiskAnalysis phDiskAnalysis:
                    return new PhysicalDiskAnalysis()
                        {
                            IdleTimePercentageAvg = phDiskAnalysis.IdleTimePercentageAvg,
                            ReadTimePercentageAvg = phDiskAnalysis.ReadTimePercentageAvg,
                            WriteTimePercentageAvg = phDiskAnalysis.WriteTimePercentageAvg,
                            TotalByteReadInMB = phDiskAnalysis.TotalByteReadInMB,
                            TotalByteWriteInMB = phDiskAnalysis.TotalByteWriteInMB,
                            AvgDiskMSPerRead = phDiskAnalysis.AvgDiskMSPerRead,
                            AvgDiskMSPerWrite = phDiskAnalysis.AvgDiskMSPerWrite
                        };

                // The ISystemInformation alias names the proxy type, and the object created below
                // is the adapter SystemInformation. ChassisType and ChassisCatalogue both go
                // through Enum.Parse by member name. If either holds a name the target enum lacks,
                // the whole conversion throws, and the other members are never copied.
                case ISystemInformation systemInformation:
                    // Capability is copied into a new list with Select(s => s).ToList(). The list
                    // itself is new, but its elements are the same values or references as in the
                    // source. A null Capability stays null.
                    return new SystemInformation()
                        {
                            BiosVersion = systemInformation.BiosVersion,
                            ChassisType = (SystemChassisType)Enum.Parse(typeof(SystemChassisType),systemInformation.ChassisType.ToString()),
                            ChassisCatalogue = (SystemChassisCatalogue)Enum.Parse(typeof(SystemChassisCatalogue),systemInformation.ChassisCatalogue.ToString()),
                            Capability = systemInformation.Capability == null ? null : systemInformation.Capability.Select(s => s).ToList(),
                            Name = systemInformation.Name,
                            Manufacturer = systemInformation.Manufacturer,
                            ServiceTag = systemInformation.ServiceTag,
                            AssetTag = systemInformation.AssetTag,
                            ManufactureDate = systemInformation.ManufactureDate,
                            FirstPowerDate = systemInformation.FirstPowerDate,
                            Hostname = systemInformation.Hostname
                        };

                // Every member is assigned as it is, except the two lists, MUILanguage and
                // Capability. Those are copied into new lists and stay null when the source list
                // is null. Version strings, numbers, flags and the time members pass through with
                // no parsing or conversion.
                case RalveZa.DthProxy.Interfaces.DtpProxy.OperatingSystemInfo osInfo:
                    return new OperatingSystemInfo()
                        {
                            OSVersion = osInfo.OSVersion,
                            Name = osInfo.Name,
                            EditionID = osInfo.EditionID,
                            OSArchitecture = osInfo.OSArchitecture,
                            BuildBranch = osInfo.BuildBranch,
                            Codename = osInfo.Codename,
                            MarketName = osInfo.MarketName,
                            ReleaseId = osInfo.ReleaseId,
                            Version = osInfo.Version,
                            CurrentMajorVersionNumber = osInfo.CurrentMajorVersionNumber,
                            CurrentMinorVersionNumber = osInfo.CurrentMinorVersionNumber,
                            CurrentVersion = osInfo.CurrentVersion,
                            CurrentBuildNumber = osInfo.CurrentBuildNumber,
                            UpdateBuildRevision = osInfo.UpdateBuildRevision,
                            MUILanguage = osInfo.MUILanguage == null ? null : osInfo.MUILanguage.Select(s => s).ToList(),
                            OSLanguage = osInfo.OSLanguage,
                            Locale = osInfo.Locale,
                            ServicePackMajorVersion = osInfo.ServicePackMajorVersion,
                            ServicePackMinorVersion = osInfo.ServicePackMinorVersion,
                            Capability = osInfo.Capability == null ? null : osInfo.Capability.Select(s => s).ToList(),
                            SystemDirectory = osInfo.SystemDirectory,
                            WindowsDirectory = osInfo.WindowsDirectory,
                            Manufacturer = osInfo.Manufacturer,
                            ProductID = osInfo.ProductID,
                            LocaleName = osInfo.LocaleName,
                            Countrycode = osInfo.Countrycode,
                            CountryName = osInfo.CountryName,
                            Platform = osInfo.Platform,
                            MaximumOsMemoryInGigabytes = osInfo.MaximumOsMemoryInGigabytes,
                            IsUserAccessControlDisabled = osInfo.IsUserAccessControlDisabled,
                            IsSystemRestorePointEnabled = osInfo.IsSystemRestorePointEnabled,
                            IsWindowsDefragmentEnabled = osInfo.IsWindowsDefragmentEnabled,
                            IsWindowsDefragmentScheduled = osInfo.IsWindowsDefragmentScheduled,
                            UserLocale = osInfo.UserLocale,
                            UserLocaleName = osInfo.UserLocaleName,
                            KernelVersion = osInfo.KernelVersion,
                            KernelArchitecture= osInfo.KernelArchitecture,
                            OSDistribution = osInfo.OSDistribution,
                            FileHistoryBackup = osInfo.FileHistoryBackup,
                            ScreenSaverEnabled = osInfo.ScreenSaverEnabled,
                            IsWindowsFirewallEnabled = osInfo.IsWindowsFirewallEnabled,
                            GeoLocationId = osInfo.GeoLocationId,
                            LastDefragmentTime = osInfo.LastDefragmentTime,
                            NextDefragmentTime = osInfo.NextDefragmentTime,
                            OobeDate = osInfo.OobeDate
                        };

                // Capacity members keep their differing units: TotalCapacityInBytes is in bytes
                // and MaxSupportedMemoryInKilobytes is in kilobytes. No conversion happens here,
                // so any comparison between them must convert units first. Capability gets the
                // same new-list copy as the other static cases.
                case RalveZa.DthProxy.Interfaces.DtpProxy.MemoryStaticInfo memInfo:
                    return new MemoryStaticInfo()
                        {
                            TotalCapacityInBytes = memInfo.TotalCapacityInBytes,
                            MaxSupportedMemoryInKilobytes = memInfo.MaxSupportedMemoryInKilobytes,
                            Capability = memInfo.Capability == null ? null : memInfo.Capability.Select(s => s).ToList(),
                            Name = memInfo.Name,
                            Description = memInfo.Description
                        };

                // Type is translated into DiskType by enum member name and throws if the name is
                // missing. The partition list is rebuilt element by element in source order, and a
                // null element in it would throw when its Name is read. Size and
                // NamespaceMarketedSizeInGB are copied as separate values, with neither derived
                // from the other.
                case RalveZa.DthProxy.Interfaces.DtpProxy.PhysicalDiskStaticInfo phDiskStInfo:
                    return new PhysicalDiskStaticInfo()
                        {
                            Type = (DiskType)Enum.Parse(typeof(DiskType),phDiskStInfo.Type.ToString()),
                            Capability = phDiskStInfo.Capability == null ? null : phDiskStInfo.Capability.Select(s => s).ToList(),
                            Name = phDiskStInfo.Name,
                            Guid = phDiskStInfo.Guid,
                            MakeModel = phDiskStInfo.MakeModel,
                            Eppid = phDiskStInfo.Eppid,
                            DeviceInstanceId = phDiskStInfo.DeviceInstanceId,
                            Description = phDiskStInfo.Description,
                            FirmwareRevision = phDiskStInfo.FirmwareRevision,
                            OEMType208SystemID = phDiskStInfo.OEMType208SystemID,
                            Size = phDiskStInfo.Size,
                            NamespaceMarketedSizeInGB = phDiskStInfo.NamespaceMarketedSizeInGB,
                            Partitions = phDiskStInfo.Partitions == null ? null :

                            phDiskStInfo.Partitions?.Select(s => new PhysicalDiskPartitionInfo
                            {
                                Name = s.Name,
                                Size = s.Size,
                                Index = s.Index,
                                Guid = s.Guid,
                                SerialNumber = s.SerialNumber,
                                IsBootVolume = s.IsBootVolume,
                                IsPageFilePresent = s.IsPageFilePresent,
                                IsCrashDump = s.IsCrashDump
                            }).ToList()

                        };

                // Location goes through Enum.Parse into BatteryLocation, while LocationInText is
                // copied as a separate string, so the two are not cross-checked. The mAh and mWh
                // capacities are copied as reported; none is derived from another or from
                // DesignVoltageInmV.
                case RalveZa.DthProxy.Interfaces.DtpProxy.BatteryStaticData batteryStaticData:
                    return new BatteryStaticData()
                        {
                            Location = (BatteryLocation)Enum.Parse(typeof(BatteryLocation), batteryStaticData.Location.ToString()),
                            Capability = batteryStaticData.Capability == null ? null : batteryStaticData.Capability.Select(s => s).ToList(),
                            ManufactureDate = batteryStaticData.ManufactureDate,
                            FullChargeCapacityInmAh = batteryStaticData.FullChargeCapacityInmAh,
                            FullChargeCapacityInmWh = batteryStaticData.FullChargeCapacityInmWh,
                            DesignCapacityInmAh = batteryStaticData.DesignCapacityInmAh,
                            DesignCapacityInmWh = batteryStaticData.DesignCapacityInmWh,
                            DesignVoltageInmV = batteryStaticData.DesignVoltageInmV,
                            SerialNumber = batteryStaticData.SerialNumber,
                            BattmanCapability = batteryStaticData.BattmanCapability,
                            SpecificationInfo = batteryStaticData.SpecificationInfo,
                            Version = batteryStaticData.Version,
                            Revision = batteryStaticData.Revision,
                            LocationInText = batteryStaticData.LocationInText,
                            Manufacturer = batteryStaticData.Manufacturer,
                            Name = batteryStaticData.Name,
                            Chemistry = batteryStaticData.Chemistry,
                            Eppid = batteryStaticData.Eppid,
                            Description = batteryStaticData.Description
                        };

                // The package-level temperatures are copied directly. Each core becomes a new
                // CoreThermalData with its name and temperature, in source order. A null Cores
                // list gives null, and a null element in it would throw when its Name is read.
                case RalveZa.DthProxy.Interfaces.DtpProxy.CpuThermalData cpuThermalData:
                    return new CpuThermalData()
                        {
                            IACoreTemperatureInCelsius = cpuThermalData.IACoreTemperatureInCelsius,
                            GTCoreTemperatureInCelsius = cpuThermalData.GTCoreTemperatureInCelsius,
                            PackageTemperatureInCelsius = cpuThermalData.PackageTemperatureInCelsius,
                            MaximumJunctionTemperatureInCelsius = cpuThermalData.MaximumJunctionTemperatureInCelsius,
                            Cores = cpuThermalData.Cores == null ? null :
                            cpuThermalData.Cores?.Select(s => new CoreThermalData()
                            {
                                Name = s.Name,
                                CoreTemperatureInCelsius = s.CoreTemperatureInCelsius
                            }).ToList()
                        };

                // This case converts a single process record. The ProcessInformationSet case below
                // copies the same sixteen members again. A member added in one place must be added
                // in the other, or standalone and set conversions of the same process will differ.
                case RalveZa.DthProxy.Interfaces.DtpProxy.ProcessInformation processInfo:
                    return new ProcessInformation()
                        {
                            Name = processInfo.Name,
                            ModulePath = processInfo.ModulePath,
                            ProductVersion = processInfo.ProductVersion,
                            ProductName = processInfo.ProductName,
                            FileDescription = processInfo.FileDescription,
                            FileVersion = processInfo.FileVersion,
                            ProcessId = processInfo.ProcessId,
                            ProcessorTimeInSeconds = processInfo.ProcessorTimeInSeconds,
                            ElapsedTimeInSeconds = processInfo.ElapsedTimeInSeconds,
                            PagedPoolBytes = processInfo.PagedPoolBytes,
                            PoolNonpagedBytes = processInfo.PoolNonpagedBytes,
                            DataBytesPerSec = processInfo.DataBytesPerSec,
                            WorkingSetPrivateInBytes =processInfo.WorkingSetPrivateInBytes,
                            NetworkReceivedTotalInBytes = processInfo.NetworkReceivedTotalInBytes,
                            NetworkSentTotalInBytes = processInfo.NetworkSentTotalInBytes,
                            SamplingIntervalInSeconds = processInfo.SamplingIntervalInSeconds
                        };

                // Unlike the other list conversions, ProcessInfoList is never null in this result.
                // It starts as an empty list and is filled only when the source list exists, so a
                // null source list and an empty one both give an empty list.
                case RalveZa.DthProxy.Interfaces.DtpProxy.ProcessInformationSet processInformationSet:
                    ProcessInformationSet set = new ProcessInformationSet()
                    {
                        ProcessInfoList = new List<ProcessInformation>()
                    };
                    // The braceless if covers the whole foreach. Elements are appended in source
                    // order, so a source with three processes yields three new ProcessInformation
                    // objects at indexes 0, 1 and 2. A null element would throw when its first
                    // member is read.
                    if (processInformationSet.ProcessInfoList != null)
                        foreach (RalveZa.DthProxy.Interfaces.DtpProxy.ProcessInformation s in processInformationSet.ProcessInfoList)
                        {
                            set.ProcessInfoList.Add(new ProcessInformation()
                            {
                                Name = s.Name,
                                ModulePath = s.ModulePath,
                                ProductVersion = s.ProductVersion,
                                ProductName = s.ProductName,
                                FileDescription = s.FileDescription,
                                FileVersion = s.FileVersion,
                                ProcessId = s.ProcessId,
                                ProcessorTimeInSeconds = s.ProcessorTimeInSeconds,
                                ElapsedTimeInSeconds = s.ElapsedTimeInSeconds,
                                PagedPoolBytes = s.PagedPoolBytes,
                                PoolNonpagedBytes = s.PoolNonpagedBytes,
                                DataBytesPerSec = s.DataBytesPerSec,
                                WorkingSetPrivateInBytes = s.WorkingSetPrivateInBytes,
                                NetworkReceivedTotalInBytes = s.NetworkReceivedTotalInBytes,
                                NetworkSentTotalInBytes = s.NetworkSentTotalInBytes,
                                SamplingIntervalInSeconds = s.SamplingIntervalInSeconds
                            });
                        }

                    return set;

                // Reached by any object whose runtime type has no case above, including a type
                // that has an entry in the mapping table but no case here. Null input also lands
                // here, as described at the switch.
                default:
                    // Logs a warning instead of throwing. Every case above returns a new object,
                    // so a null result from this method always means this branch ran, and callers
                    // can use that to detect an unsupported type.
                    _Logger.Warn($"Unable to convert data from proxy with type: {proxyData.GetType()}");
                    return null;
            }
        }

    }
}
