using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A request for one component, keyed by its identifier in the applicability results.
    /// </summary>
    public class ComponentRequestInfo
    {
        public Guid Identifier { get; set; }
    }

    /// <summary>
    /// A device that ISV catalog updates apply to.
    /// </summary>
    public class IsvDevice
    {
        public string Id { get; set; }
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

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The update plugins known on this system, kept with cached applicability results.
    /// </summary>
    public class PluginManager
    {
    }
}
