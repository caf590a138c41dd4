using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// An update catalog (its Manifest root element): where packages are served, the inventory collector
    /// components and the software components (update packages) it lists.
    /// </summary>
    [XmlRoot("Manifest")]
    public class DupCatalogManifest
    {
        [XmlAttribute("baseLocation")]
        public string BaseLocation { get; set; }

        /// <summary>Space separated protocols the base location is served over.</summary>
        [XmlAttribute("baseLocationAccessProtocols")]
        public string BaseLocationAccessProtocols { get; set; }

        [XmlAttribute("dateTime")]
        public DateTime Timestamp { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>The local file the catalog was read from.</summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlElement("InventoryComponent")]
        public List<InventoryComponent> InventoryComponents { get; set; } = new List<InventoryComponent>();

        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> SoftwareComponents { get; set; } = new List<SoftwareComponent>();
    }

    /// <summary>An inventory collector the catalog offers, for one collector type (COMPACT, COMPREHENSIVE, ARM64).</summary>
    public class InventoryComponent
    {
        [XmlAttribute("inventoryCollectorType")]
        public string InventoryCollectorType { get; set; }

        [XmlAttribute("path")]
        public string ManifestPath { get; set; }

        [XmlAttribute("vendorVersion")]
        public string VendorVersion { get; set; }

        [XmlAttribute("size")]
        public long Size { get; set; }

        [XmlAttribute("hashMD5")]
        public string Md5HashValue { get; set; }

        [XmlElement("Cryptography")]
        public Cryptography Cryptography { get; set; }

        [XmlElement("ICManifest")]
        public ICManifestLink ICManifest { get; set; }
    }

    /// <summary>Where the inventory collector's manifest is, and its hashes.</summary>
    public class ICManifestLink
    {
        [XmlAttribute("URL")]
        public string ICManifestURL { get; set; }

        [XmlElement("Cryptography")]
        public Cryptography ICManifestCryptography { get; set; }
    }

    public class Cryptography
    {
        [XmlElement("Hash")]
        public List<CatalogHash> Hashes { get; set; } = new List<CatalogHash>();
    }

    public class CatalogHash
    {
        /// <summary>MD5, SHA1, SHA256 ... as Verification's HashType names them.</summary>
        [XmlAttribute("algorithm")]
        public string Algorithm { get; set; }

        [XmlText]
        public string Hash { get; set; }
    }
}
