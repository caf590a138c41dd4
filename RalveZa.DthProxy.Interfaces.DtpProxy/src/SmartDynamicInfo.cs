/*
 * Holds SMART attribute readings for one named drive. Each attribute is a SmartAttributeDetail
 * carrying raw, normalized, worst and threshold values, all nullable. Any attribute field that is
 * not assigned stays null.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    /// <summary>
    /// This class declares only the four-argument constructor, so every instance is built with all
    /// four values passed, and any of them may be null.
    /// </summary>
    public class SmartAttributeDetail
    {
        /// <summary>
        /// RawValue is a ulong while the other three are uint, so raw counters wider than 32 bits
        /// fit.
        /// </summary>
        public ulong? RawValue;
        public uint? Normal;
        public uint? Worst;
        public uint? Threshold;

        /// <summary>
        /// Copies the arguments unchanged, with no range or ordering check. For example, (5, 100,
        /// 98, 10) gives RawValue 5, Normal 100, Worst 98 and Threshold 10.
        /// </summary>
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
        /// <summary>
        /// The attribute fields are independent. Nothing here requires any of them, and which ones
        /// are filled is up to the code that builds the object.
        /// </summary>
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
}
