using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// What an update plugin offers for one of its components: the groups (update packages) of its file information.
    /// </summary>
    public class ComponentRequestInfo
    {
        public Guid Identifier { get; set; }

        public List<ComponentRequestGroupInfo> RequestGroupList { get; set; } = new List<ComponentRequestGroupInfo>();

        /// <summary>The group <paramref name="uniqueId"/>; throws when the plugin offered none such.</summary>
        public ComponentRequestGroupInfo GetGroup(Guid uniqueId)
        {
            return RequestGroupList.First(group => group.UniqueID == uniqueId);
        }
    }

    /// <summary>An update package an update plugin offers.</summary>
    public class ComponentRequestGroupInfo
    {
        public Guid UniqueID { get; set; }

        public string ReleaseId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Version VendorVersion { get; set; }

        public DateTime ReleaseDate { get; set; }

        public Criticality Criticality { get; set; }

        public ComponentType ComponentType { get; set; }

        public Category Category { get; set; }

        public long FileSize { get; set; }

        public Uri ImportantInfoUrl { get; set; }
    }

    /// <summary>
    /// A device of this system that ISV catalog updates apply to, with its driver and the updates for it.
    /// </summary>
    public class IsvDevice
    {
        public IsvDevice(uint componentId, string description, IsvDriver driver, TorritixUpdatePackageInfo[] updates, string vendor, string model)
        {
            ComponentId = componentId;
            Description = description;
            Driver = driver;
            Updates = updates;
            Vendor = vendor;
            Model = model;
        }

        public uint ComponentId { get; }

        public string Description { get; }

        public IsvDriver Driver { get; }

        public TorritixUpdatePackageInfo[] Updates { get; }

        public string Vendor { get; }

        public string Model { get; }
    }

    /// <summary>The installed driver of an ISV device.</summary>
    public class IsvDriver
    {
        public IsvDriver(string description, string version)
        {
            Description = description;
            Version = version;
        }

        public string Description { get; }

        public string Version { get; }
    }

    /// <summary>
    /// The catalog an applicability cache holds results for.
    /// </summary>
    public enum CacheCatalogType
    {
        Pdk,
        Isv
    }

    public enum ReturnCode
    {
        Succeeded,
        Failed,
        InValidArguments,
        InvalidPath,
        InvalidProtocol,
        InvalidFileExtension,
        DownloadFailed,
        ChecksumFailed,
        SignatureFailed,
        ExtractionFailed,
        CopyFailed,
        BackupFailed,
        RestoreFailed,
        FileStatusUpdationFailed,
        InventoryCollectorUptodate,
        DemoModeEnabled
    }

    /// <summary>
    /// A self-update package waiting to be installed.
    /// </summary>
    [DataContract]
    public class SelfUpdateInfo
    {
        [DataMember]
        public string ReleaseId { get; set; }
    }

    [DataContract]
    public class SelfUpdateInfoList
    {
        public SelfUpdateInfoList(List<SelfUpdateInfo> selfUpdatePackages)
        {
            SelfUpdatePackages = selfUpdatePackages;
        }

        [DataMember]
        public List<SelfUpdateInfo> SelfUpdatePackages { get; set; }
    }
}
