using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // Memory analytics information
    public class MemoryDynamicInfo
    {
        /// <summary>
        /// Units differ: free memory is kilobytes, available memory is float bytes. For example
        /// 2097152 KB equals 2147483648 bytes, so convert before comparing.
        /// </summary>
        public ulong? FreeMemoryInKiloBytes;          // Amount of free memory available (currently unused and available for apps to allocate).
        public float? AvailableMemoryInBytes;       // The amount of immediately available for allocation (i.e. do not need to page out nor to compress).
        public float? PagesPerSecond;               // Hard page faults per second.
        public float? PageFaultsPerSecond;          // Including hard and soft faults. Since this value is generally useless, it is used to calculate the percentage share of page faults by category (hard/soft) at ODE level.
    }

    // Memory static information
    public class MemoryStaticInfo
    {
        public ulong? TotalCapacityInBytes;           // Total amount of physical memory available to the operating system. This may differ from the amount of physical memory installed in the computer, because adapters may reserve some memory for their own use.
        /// <summary>
        /// Kilobytes here, while TotalCapacityInBytes is bytes; 16 GiB reads 16777216 here and
        /// 17179869184 there.
        /// </summary>
        public ulong? MaxSupportedMemoryInKilobytes;
        public string Name;                         // Device name as appeared in the game BIOS.
        public string Description;                  // Module description
        public List<string> Capability; // Device capability.
    }
}
