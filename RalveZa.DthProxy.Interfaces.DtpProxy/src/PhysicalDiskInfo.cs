using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // Type of physical disk: SSD, HDD, or SCM.
    public enum DiskType
    {
        /// <summary>
        /// Values are fixed numbers with 1 and 2 unused; new members must not reuse a number
        /// already sent.
        /// </summary>
        Unknown = 0,
        HDD = 3,
        SSD = 4,
        SCM = 5,
    }

    // Physical disk partition information.
    public class PhysicalDiskPartitionInfo
    {
        /// <summary>
        /// Every field is nullable, so a partition that reports nothing stays distinct from false
        /// or zero.
        /// </summary>
        public string Name;                         // SSD partition name
        public ulong? Size;                         // SSD partition size
        public ulong? Index;                        // Partition Index
        public string Guid;                         // SSD partition GUID

        public string SerialNumber;                 // SSD partition serial number
        public bool? IsBootVolume;                  // Is the partition a boot volume
        public bool? IsPageFilePresent;             // Is the Page file present in partition

        public bool? IsCrashDump;                   // Does the drive also use for crash dump
    }

    // Physical disk static information.
    public class PhysicalDiskStaticInfo
    {
        public string Name;                         // SSD name
        /// <summary>
        /// Bytes here, while NamespaceMarketedSizeInGB is whole gigabytes, so the two differ by a
        /// factor of about a billion.
        /// </summary>
        public ulong? Size;                         // SSD size in bytes
        public DiskType Type;                       // Types of drive: Unknown, HDD, SDD, SCM
        public string Guid;                         // SSD GUID
        public string MakeModel;                    // SSD make and model
        public string Eppid;                        // SSD eppid
        /// <summary>
        /// May be null or empty when the disk reports no partitions.
        /// </summary>
        public List<PhysicalDiskPartitionInfo> Partitions; // SSD partition information
        public List<string> Capability; // Device capability.
        public string DeviceInstanceId;             // Physical disk instance ID.
        public string Description;                  // Physical Device Description
        public string FirmwareRevision;             // SSD FW Revision, this info is coming from WMI query
        public string OEMType208SystemID;           // OEM Type 208 SMBIOS command id (1.3.6 to 1.3.14) used only when FW Rev not present
        public ulong? NamespaceMarketedSizeInGB;    // Physical disk usable total size in GB.
    }

    // SSD dynamic information.
    public class PhysicalDiskDynamicInfo
    {
        public float? IdleTimePercentage;           // Physical disk idle time percentage
        public float? ReadTimePercentage;           // Physical disk read time percentage
        public float? WriteTimePercentage;          // Physical disk write time percentage

        // Physical disk byte read
        public long? ByteReadInMB;

        public float? ByteReadPerSecInMB;           // Physical disk byte read per second 

        // Physical disk byte write
        public long? ByteWriteInMB;

        public float? ByteWritePerSecInMB;           // Physical disk byte write per second

        /// <summary>
        /// Milliseconds per operation, averaged by the counter source, not computed here.
        /// </summary>
        public float? AvgDiskMSPerRead;              // Physical disk average time in MS per read of SSD
        public float? AvgDiskMSPerWrite;             // Physical disk average time in MS per write of SSD
    }
}
