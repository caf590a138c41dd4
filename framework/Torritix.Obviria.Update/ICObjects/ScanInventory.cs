using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.Domain.LegacyDCU.Common.ICObjects
{
    /// <summary>
    /// The inventory collector's output (its SVMInventory root element): operating system, system and devices,
    /// and the errors the collector met.
    /// </summary>
    public class ScanInventory
    {
        private readonly InvColInventory _Inventory;

        public ScanInventory(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                _Inventory = (InvColInventory)new XmlSerializer(typeof(InvColInventory)).Deserialize(reader);
            }
        }

        /// <summary>True when the output cannot be read or the collector reported errors in it.</summary>
        public static bool IsICDataInvalid(string path)
        {
            try
            {
                var inventory = new ScanInventory(File.ReadAllText(path));
                return inventory._Inventory.Errors.Count > 0 || inventory._Inventory.OperatingSystem == null;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return true;
            }
        }

        public DateTime GetTimeStamp()
        {
            return DateTime.TryParse(_Inventory.TimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime time) ? time : DateTime.MinValue;
        }

        public InvColOperatingSystem GetOperatingSystemInfo()
        {
            return _Inventory.OperatingSystem;
        }

        public InvColSystem GetSystemInfo()
        {
            return _Inventory.System;
        }

        public List<InvColDevice> GetSystemDevices()
        {
            return _Inventory.Devices;
        }
    }

    [XmlRoot("SVMInventory")]
    public class InvColInventory
    {
        [XmlAttribute("timeStamp")]
        public string TimeStamp { get; set; }

        public InvColOperatingSystem OperatingSystem { get; set; }

        public InvColSystem System { get; set; }

        [XmlElement("Device")]
        public List<InvColDevice> Devices { get; set; } = new List<InvColDevice>();

        [XmlElement("Error")]
        public List<string> Errors { get; set; } = new List<string>();
    }

    public class InvColOperatingSystem
    {
        [XmlAttribute("osVendor")]
        public string Vendor { get; set; }

        [XmlAttribute("osArch")]
        public string Arch { get; set; }

        [XmlAttribute("majorVersion")]
        public string MajorVersion { get; set; }

        [XmlAttribute("minorVersion")]
        public string MinorVersion { get; set; }

        [XmlAttribute("buildNumber")]
        public string BuildNumber { get; set; }

        [XmlAttribute("spMajorVersion")]
        public string SPMajorVersion { get; set; }

        [XmlAttribute("spMinorVersion")]
        public string SPMinorVersion { get; set; }
    }

    public class InvColSystem
    {
        /// <summary>The system ID, hexadecimal in the file (e.g. 0A1B).</summary>
        [XmlAttribute("systemID")]
        public string SystemIDText { get; set; }

        [XmlIgnore]
        public uint SystemID => uint.TryParse(SystemIDText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint id) ? id : 0;
    }

    public class InvColDevice
    {
        [XmlAttribute("componentID")]
        public string ComponentID { get; set; }

        [XmlAttribute("display")]
        public string Display { get; set; }

        [XmlAttribute("vendorID")]
        public string VendorID { get; set; }

        [XmlAttribute("subVendorID")]
        public string SubVendorID { get; set; }

        [XmlAttribute("deviceID")]
        public string DeviceID { get; set; }

        [XmlAttribute("subDeviceID")]
        public string SubDeviceID { get; set; }

        [XmlAttribute("bus")]
        public string Bus { get; set; }

        [XmlAttribute("device")]
        public string Device { get; set; }

        [XmlAttribute("function")]
        public string Function { get; set; }

        [XmlAttribute("acpiID")]
        public string AcpiID { get; set; }

        [XmlAttribute("pnpID")]
        public string PnpID { get; set; }

        [XmlAttribute("pnpProductID")]
        public string PnpProductID { get; set; }

        [XmlAttribute("hardwareID")]
        public string HardwareID { get; set; }

        [XmlAttribute("serviceTag")]
        public string ServiceTag { get; set; }

        [XmlAttribute("softwareComponentClassID")]
        public string SoftwareComponentClassID { get; set; }

        [XmlAttribute("packageFamilyName")]
        public string PackageFamilyName { get; set; }

        [XmlAttribute("extensionID")]
        public string ExtensionID { get; set; }

        [XmlElement("Application")]
        public List<InvColApplication> DeviceApplications { get; set; } = new List<InvColApplication>();
    }

    public class InvColApplication
    {
        [XmlAttribute("componentType")]
        public string ComponentType { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("packageVersion")]
        public string PackageVersion { get; set; }

        [XmlAttribute("display")]
        public string Display { get; set; }

        [XmlAttribute("inboxDriver")]
        public bool InboxDriver { get; set; }
    }
}
