using System.Collections.Generic;
using System;

// The contract side of the DTP proxy datatypes (030): the DtpAdapter hands these to other plugins,
// converted field by field from the proxy objects (057 DataConverter.ConvertFromProxy).
namespace Torritix.Enterprise.Client.Framework.Contract.DtpAdapter
{
    public class AmdGraphicDynamicInfo
    {
        public string Name;
        public uint? Index;
        public uint? Usage;
        public float? FanPercentage;
        public float? Temperature;
        public uint? BaseGpuFrequencyInKhz;
        public uint? CurrentGpuFrequencyInKhz;
        public uint? BaseMemoryFrequencyInKhz;
        public uint? CurrentMemoryFrequencyInKhz;
    }

    public class BatterySessionAnalysis
    {
        public float? HoursOn;
        public float? HoursOnAc;
        public float? HoursOnBattery;
        public int? NumberOfAcInsertion;
        public int? NumberOfBatteryInsertion;
        public int? NumberOfBatterySession;
        public int? BatterySession0To30Mins;
        public int? BatterySession31MinsTo1Hr;
        public int? BatterySession1HrTo2Hrs;
        public int? BatterySession2HrsTo3Hrs;
        public int? BatterySession3HrsTo4Hrs;
        public int? BatterySession4HrsTo6Hrs;
        public int? BatterySession6HrsTo8Hrs;
        public int? BatterySession8HrsTo12Hrs;
        public int? BatterySessionGreaterThanOrEqualTo12Hrs;
    };

    public enum BatteryLocation
    {
        InvalidLocation = 0,
        LeftBayBattery = 1,
        RightBayBattery = 2,
        PrimaryBattery = 3,
        SecondaryBattery = 4,
        DockLeftBattery = 17,
        DockRightBattery = 18,
        DockPrimaryBattery = 19,
        DockSecondaryBattery = 20,
    };
    public class BatteryStaticData
    {
        public string LocationInText;
        public BatteryLocation Location;
        public List<string> Capability;
        public int? FullChargeCapacityInmAh;
        public int? FullChargeCapacityInmWh;
        public int? DesignCapacityInmAh;
        public int? DesignCapacityInmWh;
        public int? DesignVoltageInmV;
        public int? SerialNumber;
        public int? BattmanCapability;
        public DateTimeOffset? ManufactureDate;
        public uint? SpecificationInfo;
        public int? Version;
        public int? Revision;
        public string Manufacturer;
        public string Name;
        public string Chemistry;
        public string Eppid;
        public string Description;
    }

    public class LogicalProcessor
    {
        public string Name;
        public float? AverageCpuUsed;
        public NumericalStatistics UsageStatistics;
    }
    public class TotalPhysicalProcessor
    {
        public NumericalStatistics UsageStatistics;
        public float? C0StatePercentageAverage;
        public float? C1StatePercentageAverage;
        public float? C2StatePercentageAverage;
        public float? C3StatePercentageAverage;
        public float? Usage0InPct;
        public float? Usage1To20InPct;
        public float? Usage21To40InPct;
        public float? Usage41To60InPct;
        public float? Usage61To80InPct;
        public float? Usage81To100InPct;
    }
    public class CpuAnalysis
    {
        public TotalPhysicalProcessor TotalPhysicalProcessor;
        public List<LogicalProcessor> LogicalProcessors;
        public NumericalStatistics ThrottleStatistics;
        public float? Throttle0InPct;
        public float? Throttle1To25InPct;
        public float? Throttle26To50InPct;
        public float? Throttle51To75InPct;
        public float? Throttle76To100InPct;
    }

    public class ProcessorPerformance
    {
        public string Name;
        public ulong? PercentC1Time;
        public ulong? PercentC2Time;
        public ulong? PercentC3Time;
        public ulong? PercentIdleTime;
        public ulong? PercentProcessorTime;
    }
    public class CpuDynamicData
    {
        public List<ProcessorPerformance> Processors;
        public uint? CurrentClockSpeedMHz;
    }

    public class CoreThermalData
    {
        public string Name;
        public int? CoreTemperatureInCelsius;
    }
    public class CpuThermalData
    {
        public int? IACoreTemperatureInCelsius;
        public int? GTCoreTemperatureInCelsius;
        public int? PackageTemperatureInCelsius;
        public int? MaximumJunctionTemperatureInCelsius;
        public List<CoreThermalData> Cores;
    }

    public class MemoryInPct
    {
        public float? Memory0To256MbInPct;
        public float? Memory256To512MbInPct;
        public float? Memory512To768MbInPct;
        public float? Memory768To1024MbInPct;
        public float? Memory1024To1280MbInPct;
        public float? Memory1280To1536MbInPct;
        public float? Memory1536To1792MbInPct;
        public float? Memory1792To2048MbInPct;
        public float? Memory2048To2304MbInPct;
        public float? Memory2304To2560MbInPct;
        public float? Memory2560To2816MbInPct;
        public float? Memory2816To3072MbInPct;
        public float? MemoryGT3072MbInPct;
    }
    public class MemoryAnalysis
    {
        public MemoryInPct Free;
        public MemoryInPct Available;
        public NumericalStatistics PagesPerSecond;
        public float? PagesPerSecondInPct;
        public NumericalStatistics UsageInPct;
    }

    public class MemoryDynamicInfo
    {
        public ulong? FreeMemoryInKiloBytes;
        public float? AvailableMemoryInBytes;
        public float? PagesPerSecond;
        public float? PageFaultsPerSecond;
    }
    public class MemoryStaticInfo
    {
        public ulong? TotalCapacityInBytes;
        public ulong? MaxSupportedMemoryInKilobytes;
        public string Name;
        public string Description;
        public List<string> Capability;
    }

    public class NumericalStatistics
    {
        public float? Average;
        public float? Maximum;
        public float? Minimum;
        public float? StandardDeviation;
        public float? Latest;
        public List<float?> Mode;
    }

    public class NvidiaGraphicDynamicInfo
    {
        public uint? AvailableMemoryMb;
        public uint? TotalMemoryMb;
        public uint? GpuUtilization;
        public uint? MemUtilization;
        public uint? EngineUtilization;
        public uint? BusUtilization;
        public uint? FanSpeedPercent;
        public uint? CurrentGpuFrequencyInKhz;
        public uint? BaseGpuFrequencyInKhz;
        public uint? CurrentMemoryFrequencyInKhz;
        public uint? BaseMemoryFrequencyInKhz;
        public int? TemperatureCelsius;
    }

    public class OSSystemPerf
    {
        public ulong? ProcessorQueueLength;
        public ulong? Threads;
        public ulong? Processes;
        public ulong? SystemUpTimeInSeconds;
        public ulong? FileReadBytesPerSec;
        public ulong? FileReadOperationsPerSec;
        public ulong? FileWriteBytesPerSec;
        public ulong? FileWriteOperationsPerSec;
    }

    public class OperatingSystemInfo
    {
        public string OSVersion;
        public string Name;
        public string EditionID;
        public string OSArchitecture;
        public string BuildBranch;
        public string Codename;
        public string MarketName;
        public string ReleaseId;
        public string Version;
        public string CurrentMajorVersionNumber;
        public string CurrentMinorVersionNumber;
        public string CurrentVersion;
        public string CurrentBuildNumber;
        public string UpdateBuildRevision;
        public List<string> MUILanguage;
        public string OSLanguage;
        public string Locale;
        public string ServicePackMajorVersion;
        public string ServicePackMinorVersion;
        public string SystemDirectory;
        public string WindowsDirectory;
        public string Manufacturer;
        public string ProductID;
        public string LocaleName;
        public string Countrycode;
        public string CountryName;
        public string Platform;
        public float? MaximumOsMemoryInGigabytes;
        public bool? IsUserAccessControlDisabled;
        public bool? IsSystemRestorePointEnabled;
        public bool? IsWindowsDefragmentEnabled;
        public bool? IsWindowsDefragmentScheduled;
        public DateTimeOffset? LastDefragmentTime;
        public DateTimeOffset? NextDefragmentTime;
        public uint? UserLocale;
        public string UserLocaleName;
        public string KernelVersion;
        public string KernelArchitecture;
        public string OSDistribution;
        public string FileHistoryBackup;
        public bool? ScreenSaverEnabled;
        public bool? IsWindowsFirewallEnabled;
        public List<string> Capability;
        public int? GeoLocationId;
        public DateTimeOffset? OobeDate;
    }

    public class ProcessQueueLength
    {
        public NumericalStatistics Statistics;
        public float? Length0InPct;
        public float? Length1InPct;
        public float? Length2InPct;
        public float? Length3InPct;
        public float? Length4InPct;
        public float? Length5InPct;
        public float? Length6To10InPct;
        public float? Length11To20InPct;
        public float? LengthGT20InPct;
    }
    public class ThreadCount
    {
        public NumericalStatistics Statistics;
        public double? StandardDeviation;
    }
    public class OsSystemPerfAnalysis
    {
        public ProcessQueueLength PQL;
        public ThreadCount ThreadCount;
    }

    public class PhysicalDiskAnalysis
    {
        public float? IdleTimePercentageAvg;
        public float? ReadTimePercentageAvg;
        public float? WriteTimePercentageAvg;
        public long? TotalByteReadInMB;
        public long? TotalByteWriteInMB;
        public float? AvgDiskMSPerRead;
        public float? AvgDiskMSPerWrite;
    }

    public enum DiskType
    {
        Unknown = 0,
        HDD = 3,
        SSD = 4,
        SCM = 5,
    }
    public class PhysicalDiskPartitionInfo
    {
        public string Name;
        public ulong? Size;
        public ulong? Index;
        public string Guid;
        public string SerialNumber;
        public bool? IsBootVolume;
        public bool? IsPageFilePresent;
        public bool? IsCrashDump;
    }
    public class PhysicalDiskStaticInfo
    {
        public string Name;
        public ulong? Size;
        public DiskType Type;
        public string Guid;
        public string MakeModel;
        public string Eppid;
        public List<PhysicalDiskPartitionInfo> Partitions;
        public List<string> Capability;
        public string DeviceInstanceId;
        public string Description;
        public string FirmwareRevision;
        public string OEMType208SystemID;
        public ulong? NamespaceMarketedSizeInGB;
    }
    public class PhysicalDiskDynamicInfo
    {
        public float? IdleTimePercentage;
        public float? ReadTimePercentage;
        public float? WriteTimePercentage;
        public long? ByteReadInMB;
        public float? ByteReadPerSecInMB;
        public long? ByteWriteInMB;
        public float? ByteWritePerSecInMB;
        public float? AvgDiskMSPerRead;
        public float? AvgDiskMSPerWrite;
    }

    public enum PowerStatus
    {
        UnknownPowerStatus = 0,
        AdapterConnected = 1,
        OnBattery = 2,
    }
    public class PowerDeliveryMode
    {
        public uint? TurnOffDisplayAfterSeconds;
        public uint? SleepAfterSeconds;
        public uint? DisplayBrightnessPercentage;
    }
    public class PowerPlan
    {
        public string Name;
        public bool? Active;
        public PowerDeliveryMode ACMode;
        public PowerDeliveryMode DCMode;
        public List<string> Capability;
    }
    public class PowerSource
    {
        public PowerStatus State;
    }
    public class PowerSourceChangeEvent
    {
        public PowerStatus StateChange;
        public DateTimeOffset? Timestamp;
    }

    public class ProcessInformation
    {
        public string Name;
        public uint? ProcessId;
        public float? ProcessorTimeInSeconds;
        public float? ElapsedTimeInSeconds;
        public ulong? PagedPoolBytes;
        public ulong? PoolNonpagedBytes;
        public float? DataBytesPerSec;
        public ulong? WorkingSetPrivateInBytes;
        public string ModulePath;
        public string ProductVersion;
        public string ProductName;
        public string FileDescription;
        public string FileVersion;
        public ulong? NetworkReceivedTotalInBytes;
        public ulong? NetworkSentTotalInBytes;
        public float? SamplingIntervalInSeconds;
    }
    public class ProcessInformationSet
    {
        public List<ProcessInformation> ProcessInfoList;
    }

    public enum StatusType
    {
        None = 0,
        StartService = 1,
        InService = 2,
        EndService = 3,
    }
    public class ServiceStatus
    {
        public string Description;
        public StatusType Status;
        public DateTimeOffset? Timetamp;
    }

    public class SmartAttributeDetail
    {
        public ulong? RawValue;
        public uint? Normal;
        public uint? Worst;
        public uint? Threshold;
        public SmartAttributeDetail(ulong? rawValue, uint? normal, uint? worst, uint? threshold)
        {
            this.RawValue = rawValue;
            this.Normal = normal;
            this.Worst = worst;
            this.Threshold = threshold;
        }
    }
    public class SmartDynamicInfo
    {
        public string Name;
        public SmartAttributeDetail RawReadErrorRate;
        public SmartAttributeDetail SpinUpTime;
        public SmartAttributeDetail StartStopCount;
        public SmartAttributeDetail ReallocSectorCount;
        public SmartAttributeDetail SeekErrorRate;
        public SmartAttributeDetail PowerOnHour;
        public SmartAttributeDetail SpinRetryCount;
        public SmartAttributeDetail RecalibrationRetries;
        public SmartAttributeDetail PowerCycleCount;
        public SmartAttributeDetail ProgramFailCount;
        public SmartAttributeDetail EraseFailCount;
        public SmartAttributeDetail WearLevelingCount;
        public SmartAttributeDetail UsedReservedBlockCount;
        public SmartAttributeDetail UsedReservedBlockCountTotal;
        public SmartAttributeDetail UnusedReservedBlockCount;
        public SmartAttributeDetail ProgramFailCountTotal;
        public SmartAttributeDetail EraseFailCountTotal;
        public SmartAttributeDetail UncorrectableErrorCount;
        public SmartAttributeDetail ShockEvent;
        public SmartAttributeDetail EmergencyRetractCount;
        public SmartAttributeDetail LoadUnloadCycleCount;
        public SmartAttributeDetail Temperature;
        public SmartAttributeDetail EccRate;
        public SmartAttributeDetail ReallocationEventCount;
        public SmartAttributeDetail CurrentPendingSectorCount;
        public SmartAttributeDetail UncorrectableSectorCount;
        public SmartAttributeDetail CRCErrorCount;
        public SmartAttributeDetail WriteErrorRate;
        public SmartAttributeDetail ProgramEraseCycleCount;
        public SmartAttributeDetail HeadFlyingHours;
        public SmartAttributeDetail TotalBlocksRead;
        public SmartAttributeDetail TotalBlocksWritten;
        public SmartAttributeDetail FreeFallCount;
    }

    public class NvmeCriticalWarning
    {
        public bool? LowAvailableSpace;
        public bool? OutOfTemperatureThreshold;
        public bool? DegradedReliability;
        public bool? ReadOnly;
        public bool? FailedVolatileMemoryBackupDevice;
        public bool? UnreliablePersistentMemoryRegion;
    };
    public class NvmeEnduranceGroupCriticalWarningSummary
    {
        public bool? LowAvailableSpareCapacity;
        public bool? DegradedReliability;
        public bool? ReadOnly;
    };
    public class NvmeHealthInfo
    {
        public int? CompositeTemperature;
        public uint? AvailableSpare;
        public uint? AvailableSpareThreshold;
        public uint? PercentageUsed;
        public byte[] DataUnitRead;
        public byte[] DataUnitWritten;
        public byte[] HostReadCommands;
        public byte[] HostWrittenCommands;
        public byte[] ControllerBusyTime;
        public byte[] PowerCycles;
        public byte[] PowerOnHours;
        public byte[] UnsafeShutdowns;
        public byte[] MediaAndDataIntegrityErrors;
        public byte[] NumberOfErrorInfoLogEntries;
        public uint? WarningCompositeTemperatureTime;
        public uint? CriticalCompositeTemperatureTime;
        public int? TemperatureSensor1;
        public int? TemperatureSensor2;
        public int? TemperatureSensor3;
        public int? TemperatureSensor4;
        public int? TemperatureSensor5;
        public int? TemperatureSensor6;
        public int? TemperatureSensor7;
        public int? TemperatureSensor8;
        public uint? ThermalMgmtTemperature1TransitionCount;
        public uint? ThermalMgmtTemperature2TransitionCount;
        public uint? TotalTimeForThermalMgmtTemperature1;
        public uint? TotalTimeForThermalMgmtTemperature2;
        public NvmeCriticalWarning CriticalWarning;
        public NvmeEnduranceGroupCriticalWarningSummary EnduranceGroupCriticalWarningSummary;
    };
    public class NvmeCustomizedHealthInfo
    {
        public uint? WearLevelingCount;
        public uint? UsedReservedBlockCountWorstCaseComponent;
        public uint? UsedReservedBlockCountSsdTotal;
        public uint? ReservedBlockCountSsdTotal;
        public uint? MinimumTemperature;
        public uint? MaximumTemperature;
        public byte[] TotalDataWrittenByController;
        public uint? AccumulatedHostActiveIdleCounter;
        public uint? AccumulatedNonOperationalPowerStateCounter;
        public uint? AbnormalInputVccVoltageCounter;
    };
    public class SmartNvmeInfo
    {
        public NvmeHealthInfo HealthInfo;
        public NvmeCustomizedHealthInfo CustomizedHealthInfo;
    }

    public enum SystemChassisCatalogue
    {
        ChassisTypeCatalogueReservedID = 0,
        DesktopCatalogue = 1,
        LaptopCatalogue = 2,
        UnknownCatalogue = 3,
    }
    public enum SystemChassisType
    {
        ChassisTypeReservedID = 0,
        OtherChassisType = 1,
        UnknownChassisType = 2,
        Desktop = 3,
        LowProfileDesktop = 4,
        PizzaBox = 5,
        MiniTower = 6,
        Tower = 7,
        Portable = 8,
        Laptop = 9,
        Notebook = 10,
        HandHeld = 11,
        DockingStation = 12,
        AllInOne = 13,
        SubNotebook = 14,
        SpaceSaving = 15,
        LunchBox = 16,
        MainServerChassis = 17,
        ExpansionChassis = 18,
        SubChassis = 19,
        BusExpansionChassis = 20,
        PeripheralChassis = 21,
        RAIDChassis = 22,
        RackMountChassis = 23,
        SealedCasePC = 24,
        MultiSystemChassis = 25,
        CompactPCI = 26,
        AdvancedTCA = 27,
        Blade = 28,
        BladeEnclosure = 29,
        Tablet = 30,
        Convertible = 31,
        Detachable = 32,
        IoTGateway = 33,
        EmbeddedPC = 34,
        MiniPC = 35,
        StickPC = 36
    }
    public class SystemInformation
    {
        public string BiosVersion;
        public SystemChassisType ChassisType;
        public SystemChassisCatalogue ChassisCatalogue;
        public string Name;
        public string ServiceTag;
        public string AssetTag;
        public DateTimeOffset? ManufactureDate;
        public DateTimeOffset? FirstPowerDate;
        public string Hostname;
        public List<string> Capability;
        public string Manufacturer;
    }

    public enum ThermalLocation
    {
        ThermalLocationUnknown = 0,
        ThermalLocationCpuExternal = 1,
        ThermalLocationVideo = 2,
        ThermalLocationMemory1 = 3,
        ThermalLocationPlatform = 4,
        ThermalLocationAmbient = 5,
        ThermalLocationHarddrive = 6,
        ThermalLocationCpuInternal = 7,
        ThermalLocationMemory2 = 8,
        ThermalLocationChipset = 9,
        ThermalLocationCharger = 10,
        ThermalLocationBackPanel = 11,
        ThermalLocationMemory3 = 12,
        ThermalLocationLte = 13,
    };
    public class ThermalInfo
    {
        public string Description;
        public ThermalLocation Location;
        public int? TemperatureInCelsius;
    }
}
