using System;
using System.Collections.Generic;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// The settings an applicability run uses; a cache is dirty when one of them changes.
    /// </summary>
    public class LegacyDcuConfig
    {
        public ClientCatalogType CatalogType { get; set; }

        public int InstallDelayInDays { get; set; }

        public PrecedenceFlags PrecedenceFlags { get; set; }

        public string SingleUpdateId { get; set; }

        public string InventoryFilePath { get; set; }

        public string PdkCatalogFilePath { get; set; }

        public string IsvCatalogFilePath { get; set; }

        public string PrecedenceCatalogFilePath { get; set; }

        /// <summary>The block, green and hidden lists of the settings are not applied.</summary>
        public bool IsCustomListsIgnored { get; set; }

        /// <summary>Components whose updates the run leaves out (ISV locks).</summary>
        public List<string> IgnoredComponentIds { get; set; }

        public Uri BaseLocationUri { get; set; }

        /// <summary>The catalog the run reads, when one was chosen before it.</summary>
        public CatalogInfo SelectedCatalog { get; set; }

        public ExtendedApplicableUpdatesData Results { get; set; }
    }

    /// <summary>What the caller of an applicability run gives it.</summary>
    public class LegacyDcuConfigParameters
    {
        public string InventoryFilePath { get; set; }

        /// <summary>The only release the run looks for; empty for all.</summary>
        public string ForceUpdateReleaseId { get; set; }

        public bool IsCustomListsIgnored { get; set; }

        public Uri BaseLocationUri { get; set; }

        public CatalogInfo SelectedCatalog { get; set; }

        public ExtendedApplicableUpdatesData Results { get; set; }
    }
}

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    using System;

    public enum ClientCatalogType
    {
        Pdk,
        PdkCustomCatalog,
        CustomPdk,
        Isv
    }

    [Flags]
    public enum PrecedenceFlags
    {
        Ignore = 0,
        Blocklist = 1,
        Greenlist = 2,
        Hiddenlist = 4
    }
}

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Xml;
    using System.Xml.Serialization;
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
    using Torritix.Obviria.Update.XmlModels;

    /// <summary>
    /// The catalog an applicability run read: where it came from, the local file, its content hash and what it holds.
    /// </summary>
    public class CatalogInfo
    {
        public CatalogInfo()
        {
        }

        public CatalogInfo(string sourceCatalogPath, string localCatalogPath, DupCatalogManifest manifest)
        {
            SourceCatalogPath = sourceCatalogPath;
            LocalCatalogPath = localCatalogPath;
            Manifest = manifest;
            using (var sha = SHA256.Create())
            using (FileStream file = File.OpenRead(localCatalogPath))
            {
                CatalogFileHash = sha.ComputeHash(file);
            }
        }

        public string SourceCatalogPath { get; set; }

        public string LocalCatalogPath { get; set; }

        public byte[] CatalogFileHash { get; set; }

        public DupCatalogManifest Manifest { get; set; }

        /// <summary>
        /// Reads a catalog file; checked against the XML schema <paramref name="schemaPath"/> when one is given.
        /// Null when the file cannot be read as a catalog.
        /// </summary>
        public static DupCatalogManifest LoadCatalogFile(string catalogPath, string schemaPath, ClientCatalogType catalogType)
        {
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                if (!string.IsNullOrEmpty(schemaPath))
                {
                    settings.Schemas.Add(null, schemaPath);
                    settings.ValidationType = ValidationType.Schema;
                }
                using (XmlReader reader = XmlReader.Create(catalogPath, settings))
                {
                    var manifest = (DupCatalogManifest)new XmlSerializer(typeof(DupCatalogManifest)).Deserialize(reader);
                    manifest.FilePath = catalogPath;
                    return manifest;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
