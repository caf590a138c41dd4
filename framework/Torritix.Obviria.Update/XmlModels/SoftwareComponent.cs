using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>An update package in the catalog: what it is, where it is served and which systems and devices it is for.</summary>
    public class SoftwareComponent
    {
        [XmlAttribute("identifier")]
        public string Identifier { get; set; }

        [XmlAttribute("releaseID")]
        public string ReleaseID { get; set; }

        [XmlAttribute("path")]
        public string ManifestPath { get; set; }

        [XmlAttribute("vendorVersion")]
        public string VendorVersion { get; set; }

        [XmlAttribute("torritixVersion")]
        public string TorritixVersion { get; set; }

        [XmlAttribute("releaseDate")]
        public string ReleaseDate { get; set; }

        [XmlAttribute("size")]
        public long Size { get; set; }

        [XmlAttribute("hashMD5")]
        public string Md5HashValue { get; set; }

        public TextDisplay Name { get; set; }

        public TextDisplay Description { get; set; }

        public ValueDisplay ComponentType { get; set; }

        public ValueDisplay Category { get; set; }

        public ValueDisplay Criticality { get; set; }

        public ImportantInfo ImportantInfo { get; set; }

        public Cryptography Cryptography { get; set; }

        public SupportedDevices SupportedDevices { get; set; }

        public SupportedSystems SupportedSystems { get; set; }

        public ComponentISVCertifications ISVCertifications { get; set; }

        public SharedModules SharedModules { get; set; }

        /// <summary>The inventory component ID the package matched on this system (set by the analysis).</summary>
        [XmlIgnore]
        public string MatchedIcComponentId { get; set; }

        /// <summary>The installed version the package was compared with (set by the analysis).</summary>
        [XmlIgnore]
        public string InventoryVersion { get; set; }

        [XmlIgnore]
        public bool IsInstalled { get; set; }

        [XmlIgnore]
        public bool IsFailed { get; set; }
    }

    public class Display
    {
        [XmlAttribute("lang")]
        public string Language { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>A text shown to the user.</summary>
    public class TextDisplay
    {
        public string Display { get; set; }
    }

    /// <summary>A catalog code (value attribute) and the text shown for it.</summary>
    public class ValueDisplay
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        public Display Display { get; set; }
    }

    public class ImportantInfo
    {
        [XmlAttribute("URL")]
        public string Url { get; set; }
    }

    public class SupportedDevices
    {
        [XmlElement("Device")]
        public List<ComponentDevice> Devices { get; set; } = new List<ComponentDevice>();
    }

    /// <summary>A device the package is for: its inventory component ID and PCI IDs.</summary>
    public class ComponentDevice
    {
        [XmlAttribute("componentID")]
        public string ComponentID { get; set; }

        [XmlElement("PCIInfo")]
        public List<PciInfo> PCI { get; set; } = new List<PciInfo>();
    }

    public class PciInfo
    {
        [XmlAttribute("deviceID")]
        public string DeviceID { get; set; }

        [XmlAttribute("vendorID")]
        public string VendorID { get; set; }

        [XmlAttribute("subDeviceID")]
        public string SubDeviceID { get; set; }

        [XmlAttribute("subVendorID")]
        public string SubVendorID { get; set; }
    }

    public class SupportedSystems
    {
        [XmlElement("Brand")]
        public List<Brand> Brands { get; set; } = new List<Brand>();
    }

    public class Brand
    {
        [XmlElement("Model")]
        public List<Model> Models { get; set; } = new List<Model>();
    }

    public class Model
    {
        [XmlAttribute("systemID")]
        public string SystemID { get; set; }
    }

    public class SharedModules
    {
        [XmlElement("SharedModule")]
        public List<SharedModule> SharedModuleList { get; set; } = new List<SharedModule>();
    }

    public class SharedModule
    {
        [XmlAttribute("moduleID")]
        public string ModuleID { get; set; }
    }

    public class ComponentISVCertifications
    {
        [XmlElement("Certification")]
        public List<Certification> ISVCertificationList { get; set; } = new List<Certification>();
    }

    public class Certification
    {
        public ISVInfo ISVInfo { get; set; }
    }

    public class ISVInfo
    {
        public ValueDisplay Name { get; set; }

        [XmlElement("ISVProduct")]
        public List<ISVProduct> ISVProductList { get; set; } = new List<ISVProduct>();
    }

    public class ISVProduct
    {
        [XmlAttribute("productID")]
        public string ProductID { get; set; }

        [XmlAttribute("allVersions")]
        public string AllVersions { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        public Display Display { get; set; }
    }
}
