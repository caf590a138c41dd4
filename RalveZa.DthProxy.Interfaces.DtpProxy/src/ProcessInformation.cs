using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // Process information
    public class ProcessInformation
    {
        public string Name;                         // process name
        public uint? ProcessId;                     // process identifier
        /// <summary>
        /// Processor seconds can exceed elapsed seconds on multicore machines, since processor time
        /// adds up across cores.
        /// </summary>
        public float? ProcessorTimeInSeconds;       // Time amount in seconds that this process has been scheduled to run on processor
        public float? ElapsedTimeInSeconds;         // Elapsed time amount in seconds that this process has been operating
        public ulong? PagedPoolBytes;               // The number of paged pool bytes for a process
        public ulong? PoolNonpagedBytes;            // The number of non-paged pool bytes for a process
        public float? DataBytesPerSec;              // The data bytes per sec consumed by process
        public ulong? WorkingSetPrivateInBytes;     // The working set bytes for which is the current size of this process's Private Working Set (Memory that is exclusively linked to the process, sum of committed memory private bytes and the non-committed memory allocated)
        public string ModulePath;                   // Module path
        public string ProductVersion;               // Product Version
        public string ProductName;                  // Product Name
        public string FileDescription;              // File Description
        public string FileVersion;                  // File Version
        /// <summary>
        /// Network values are running byte totals, unlike the float per-second rate in
        /// DataBytesPerSec.
        /// </summary>
        public ulong? NetworkReceivedTotalInBytes;  // Network Received Total in Bytes
        public ulong? NetworkSentTotalInBytes;      // Network Sent Total in Bytes
        /// <summary>
        /// Float seconds, so sub-second intervals such as 0.5 can be expressed.
        /// </summary>
        public float? SamplingIntervalInSeconds;    // Sampling Interval in seconds
    }

    // ProcessInformation set
    public class ProcessInformationSet
    {
        /// <summary>
        /// May be null or empty when no processes were reported.
        /// </summary>
        public List<ProcessInformation> ProcessInfoList;
    }
}
