/*
 * Models NVMe drive health. SmartNvmeInfo joins a standard health block and a customized health
 * block. NvmeHealthInfo holds temperatures, spare and wear percentages, counters stored as raw
 * byte arrays, thermal management counts and times, and two nested sets of warning flags.
 * NvmeCustomizedHealthInfo adds wear, reserved-block, temperature and power-state counters.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    /// <summary>
    /// Each flag is a nullable bool, so null means the flag was not filled, which is distinct from
    /// false.
    /// </summary>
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
        /// <summary>
        /// This is a signed int, so a temperature below zero can be stored.
        /// </summary>
        public int? CompositeTemperature; // Celsius
        public uint? AvailableSpare; // Percentage
        public uint? AvailableSpareThreshold; // Percentage
        public uint? PercentageUsed; // Percentage

        /// <summary>
        /// These counters are byte arrays, not integers. Callers must turn the bytes into numbers
        /// themselves, since no length or byte order is fixed here.
        /// </summary>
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

        public uint? WarningCompositeTemperatureTime; // Minutes
        public uint? CriticalCompositeTemperatureTime; // Minutes

        /// <summary>
        /// There are eight sensor fields, and any sensor that is not filled stays null.
        /// </summary>
        public int? TemperatureSensor1; // Celsius
        public int? TemperatureSensor2; // Celsius
        public int? TemperatureSensor3; // Celsius
        public int? TemperatureSensor4; // Celsius
        public int? TemperatureSensor5; // Celsius
        public int? TemperatureSensor6; // Celsius
        public int? TemperatureSensor7; // Celsius
        public int? TemperatureSensor8; // Celsius

        /// <summary>
        /// These transition counts pair with the two total-time fields just below.
        /// </summary>
        public uint? ThermalMgmtTemperature1TransitionCount;
        public uint? ThermalMgmtTemperature2TransitionCount;
        public uint? TotalTimeForThermalMgmtTemperature1; // seconds
        public uint? TotalTimeForThermalMgmtTemperature2; // seconds

        public NvmeCriticalWarning CriticalWarning;
        public NvmeEnduranceGroupCriticalWarningSummary EnduranceGroupCriticalWarningSummary;
    };

    public class NvmeCustomizedHealthInfo
    {
        public uint? WearLevelingCount; // Percentage

        public uint? UsedReservedBlockCountWorstCaseComponent; // Percentage
        public uint? UsedReservedBlockCountSsdTotal; // Percentage
        public uint? ReservedBlockCountSsdTotal; // Percentage

        public uint? MinimumTemperature; // Celsius
        public uint? MaximumTemperature; // Celsius

        /// <summary>
        /// This is also a raw byte array, left for the caller to interpret.
        /// </summary>
        public byte[] TotalDataWrittenByController;

        public uint? AccumulatedHostActiveIdleCounter; // Unit is 16 minutes for U.2 and 0.5 hour for M.2
        public uint? AccumulatedNonOperationalPowerStateCounter;
        public uint? AbnormalInputVccVoltageCounter;
    };

    public class SmartNvmeInfo
    {
        public NvmeHealthInfo HealthInfo;
        public NvmeCustomizedHealthInfo CustomizedHealthInfo;
    }
}
