using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // CPU Performance
    public class ProcessorPerformance
    {
        public string Name;                             // Processor Name
        /// <summary>
        /// Percent fields are unsigned whole numbers, so fractions are lost and negative values
        /// cannot be held.
        /// </summary>
        public ulong? PercentC1Time;                    // AMount of time spent in C1 idle state (in percent)
        public ulong? PercentC2Time;                    // Amount of time spent in C2 idle state (in percent)
        public ulong? PercentC3Time;                    // Amount of time spent in C3 idle state (in percent)
        public ulong? PercentIdleTime;                  // Amount of time spent in idle (in percent)
        public ulong? PercentProcessorTime;             // Total Processor Time (in percent)
    }

    // CPU Utilization
    public class CpuDynamicData
    {
        /// <summary>
        /// One entry per processor instance, told apart by Name; the reference may be null.
        /// </summary>
        public List<ProcessorPerformance> Processors;
        public uint? CurrentClockSpeedMHz;              // Processor Speed in MHz
    }
}
