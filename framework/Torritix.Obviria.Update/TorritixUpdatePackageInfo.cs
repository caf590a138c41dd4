using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// An applicable update package as the update operations report it: what the catalog says of it and
    /// what this system needs to apply it. Two packages are the same when their identifier and release are.
    /// </summary>
    [DataContract]
    public class TorritixUpdatePackageInfo
    {
        public TorritixUpdatePackageInfo()
        {
        }

        /// <summary>A copy of <paramref name="other"/>.</summary>
        protected TorritixUpdatePackageInfo(TorritixUpdatePackageInfo other)
            : this(other.Identifier, other.ReleaseId, other.Name, other.VendorVersion, other.TorritixVersion, other.ReleaseDate, other.Criticality,
                  other.ComponentType, other.Category, other.IsInventoryComponent, other.IsIsvLocked, other.Path, other.File, other.FileSize, other.Hash,
                  other.HashAlgorithm, other.Description, other.Dependencies, other.HasDependency, other.IsDependency, other.IsDockUpdate,
                  other.RequiresRebootToContinue, other.ImportantInfoUrl, other.MatchedIcComponentId, other.InventoryVersion, other.SharedModules,
                  other.IsvCertifications, other.PluginId, other.RequiresPowerAdapter, other.BiosPasswordStatus, other.AffectsTpmMeasurements,
                  other.BitLockerProtection)
        {
        }

        public TorritixUpdatePackageInfo(
            Guid identifier,
            string releaseId,
            string name,
            string vendorVersion,
            string torritixVersion,
            string releaseDate,
            Criticality criticality,
            ComponentType componentType,
            Category category,
            bool isInventoryComponent,
            bool isIsvLocked,
            Uri path,
            string file,
            long fileSize,
            string hash,
            HashAlgorithm hashAlgorithm,
            string description,
            UpdateDependency dependencies,
            bool hasDependency,
            bool isDependency,
            bool isDockUpdate,
            bool requiresRebootToContinue,
            Uri importantInfoUrl,
            string matchedIcComponentId,
            string inventoryVersion,
            List<string> sharedModules,
            List<ISVCertification> isvCertifications,
            Guid? pluginId,
            bool requiresPowerAdapter,
            BiosPasswordStatus biosPasswordStatus,
            bool affectsTpmMeasurements,
            BitLockerProtection bitLockerProtection)
        {
            Identifier = identifier;
            ReleaseId = releaseId;
            Name = name;
            VendorVersion = vendorVersion;
            TorritixVersion = torritixVersion;
            ReleaseDate = releaseDate;
            Criticality = criticality;
            ComponentType = componentType;
            Category = category;
            IsInventoryComponent = isInventoryComponent;
            IsIsvLocked = isIsvLocked;
            Path = path;
            File = file;
            FileSize = fileSize;
            Hash = hash;
            HashAlgorithm = hashAlgorithm;
            Description = description;
            Dependencies = dependencies;
            HasDependency = hasDependency;
            IsDependency = isDependency;
            IsDockUpdate = isDockUpdate;
            RequiresRebootToContinue = requiresRebootToContinue;
            ImportantInfoUrl = importantInfoUrl;
            MatchedIcComponentId = matchedIcComponentId;
            InventoryVersion = inventoryVersion;
            SharedModules = sharedModules;
            IsvCertifications = isvCertifications;
            PluginId = pluginId;
            RequiresPowerAdapter = requiresPowerAdapter;
            BiosPasswordStatus = biosPasswordStatus;
            AffectsTpmMeasurements = affectsTpmMeasurements;
            BitLockerProtection = bitLockerProtection;
        }

        [DataMember]
        public Guid Identifier { get; set; }

        [DataMember]
        public string ReleaseId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string VendorVersion { get; set; }

        [DataMember]
        public string TorritixVersion { get; set; }

        [DataMember]
        public string ReleaseDate { get; set; }

        [DataMember]
        public Criticality Criticality { get; set; }

        [DataMember]
        public ComponentType ComponentType { get; set; }

        [DataMember]
        public Category Category { get; set; }

        [DataMember]
        public bool IsInventoryComponent { get; set; }

        [DataMember]
        public bool IsIsvLocked { get; set; }

        [DataMember]
        public Uri Path { get; set; }

        [DataMember]
        public string File { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string Hash { get; set; }

        [DataMember]
        public HashAlgorithm HashAlgorithm { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public UpdateDependency Dependencies { get; set; }

        [DataMember]
        public bool HasDependency { get; set; }

        [DataMember]
        public bool IsDependency { get; set; }

        [DataMember]
        public bool IsDockUpdate { get; set; }

        [DataMember]
        public bool RequiresRebootToContinue { get; set; }

        [DataMember]
        public Uri ImportantInfoUrl { get; set; }

        [DataMember]
        public string MatchedIcComponentId { get; set; }

        [DataMember]
        public string InventoryVersion { get; set; }

        [DataMember]
        public List<string> SharedModules { get; set; }

        [DataMember]
        public List<ISVCertification> IsvCertifications { get; set; }

        [DataMember]
        public Guid? PluginId { get; set; }

        [DataMember]
        public bool RequiresPowerAdapter { get; set; }

        [DataMember]
        public BiosPasswordStatus BiosPasswordStatus { get; set; }

        [DataMember]
        public bool AffectsTpmMeasurements { get; set; }

        [DataMember]
        public BitLockerProtection BitLockerProtection { get; set; }

        public override bool Equals(object obj)
        {
            return obj is TorritixUpdatePackageInfo other && Identifier == other.Identifier && ReleaseId == other.ReleaseId;
        }

        public override int GetHashCode()
        {
            return Identifier.GetHashCode() ^ (ReleaseId ?? string.Empty).GetHashCode();
        }
    }
}
