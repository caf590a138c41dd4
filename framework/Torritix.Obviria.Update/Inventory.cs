using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Update
{
    /// <summary>What the inventory collector found on this system: operating system, system ID and devices with their software.</summary>
    public class Inventory
    {
        public Inventory(DateTime timeStamp, InventoryOperatingSystem operatingSystem, InventorySystem system, List<InventoryDevice> deviceList)
        {
            TimeStamp = timeStamp;
            OperatingSystem = operatingSystem;
            System = system;
            DeviceList = deviceList;
        }

        public DateTime TimeStamp { get; }

        public InventoryOperatingSystem OperatingSystem { get; }

        public InventorySystem System { get; }

        public List<InventoryDevice> DeviceList { get; }
    }

    public class InventorySystem
    {
        public InventorySystem(uint systemId)
        {
            SystemId = systemId;
        }

        public uint SystemId { get; }
    }

    public enum InventoryArchitecture
    {
        X86,
        X64,
        IA64,
        Arm,
        Arm64
    }

    public class InventoryOperatingSystem
    {
        public InventoryOperatingSystem(string vendor, InventoryArchitecture architecture, string version, string servicePackVersion)
        {
            Vendor = vendor;
            Architecture = architecture;
            Version = version;
            ServicePackVersion = servicePackVersion;
        }

        public string Vendor { get; }

        public InventoryArchitecture Architecture { get; }

        public string Version { get; }

        public string ServicePackVersion { get; }
    }

    /// <summary>A piece of software installed for a device.</summary>
    public class InventoryApplication
    {
        public InventoryApplication(ComponentType componentType, string version, string packageVersion, string display, bool inboxDriver)
        {
            ComponentType = componentType;
            Version = version;
            PackageVersion = packageVersion;
            Display = display;
            InboxDriver = inboxDriver;
        }

        public ComponentType ComponentType { get; }

        public string Version { get; }

        public string PackageVersion { get; }

        public string Display { get; }

        public bool InboxDriver { get; }
    }

    /// <summary>A device of this system and the software installed for it.</summary>
    public class InventoryDevice
    {
        public InventoryDevice()
            : this(null, new List<InventoryApplication>())
        {
        }

        protected InventoryDevice(string description, List<InventoryApplication> application)
        {
            Description = description;
            Application = application;
        }

        public string Description { get; }

        public List<InventoryApplication> Application { get; }
    }

    /// <summary>A device known by its inventory component ID.</summary>
    public class InventoryComponentDevice : InventoryDevice
    {
        public InventoryComponentDevice()
        {
        }

        public InventoryComponentDevice(uint componentId, string description, List<InventoryApplication> application, string serviceTag)
            : base(description, application)
        {
            ComponentId = componentId;
            ServiceTag = serviceTag;
        }

        public uint ComponentId { get; }

        public string ServiceTag { get; }
    }

    public class InventoryPciDevice : InventoryDevice
    {
        public InventoryPciDevice(string vendorId, string subVendorId, string deviceId, string subDeviceId, string bus, string device, string function,
            string description, List<InventoryApplication> application)
            : base(description, application)
        {
            VendorId = vendorId;
            SubVendorId = subVendorId;
            DeviceId = deviceId;
            SubDeviceId = subDeviceId;
            Bus = bus;
            Device = device;
            Function = function;
        }

        public string VendorId { get; }

        public string SubVendorId { get; }

        public string DeviceId { get; }

        public string SubDeviceId { get; }

        public string Bus { get; }

        public string Device { get; }

        public string Function { get; }
    }

    public class InventoryAcpiPnpDevice : InventoryDevice
    {
        public InventoryAcpiPnpDevice(uint componentId, string acpiId, string pnpId, string pnpProductId, string hardwareId, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            ComponentId = componentId;
            AcpiId = acpiId;
            PnpId = pnpId;
            PnpProductId = pnpProductId;
            HardwareId = hardwareId;
        }

        public uint ComponentId { get; }

        public string AcpiId { get; }

        public string PnpId { get; }

        public string PnpProductId { get; }

        public string HardwareId { get; }
    }

    public class InventorySoftwareComponentDevice : InventoryDevice
    {
        public InventorySoftwareComponentDevice(string softwareComponentClassId, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            SoftwareComponentClassId = softwareComponentClassId;
        }

        public string SoftwareComponentClassId { get; }
    }

    public class InventoryApplicationComponentDevice : InventoryDevice
    {
        public InventoryApplicationComponentDevice(string packageFamilyName, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            PackageFamilyName = packageFamilyName;
        }

        public string PackageFamilyName { get; }
    }

    public class InventoryExtensionDevice : InventoryDevice
    {
        public InventoryExtensionDevice(string extensionId, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            ExtensionId = extensionId;
        }

        public string ExtensionId { get; }
    }
}
