/*
 * Describes the system as a whole: identification strings, BIOS version, dates, a capability list
 * and two chassis enums. ChassisType gives the specific form factor and ChassisCatalogue a coarse
 * grouping. Both enums are non-nullable, so an unset field reads as 0, the reserved ID.
 */
using System;
using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    /// <summary>
    /// This is a coarse grouping of ChassisType, but no mapping between the two enums is done here.
    /// </summary>
    public enum SystemChassisCatalogue
    {
        ChassisTypeCatalogueReservedID = 0,

        DesktopCatalogue = 1,
        LaptopCatalogue = 2,
        UnknownCatalogue = 3,
    }

    /// <summary>
    /// Values 1 through 36 run without gaps, and 0 is reserved and is also what an unset field
    /// holds.
    /// </summary>
    public enum SystemChassisType
    {
        ChassisTypeReservedID = 0,
        OtherChassisType = 1,
        UnknownChassisType = 2,
        Desktop = 3,
        LowProfileDesktop = 4,
        PizzaBox = 5,
        MiniTower = 6,
        Tower = 7,
        Portable = 8,
        Laptop = 9,
        Notebook = 10,
        HandHeld = 11,
        DockingStation = 12,
        AllInOne = 13,
        SubNotebook = 14,
        SpaceSaving = 15,
        LunchBox = 16,
        MainServerChassis = 17,
        ExpansionChassis = 18,
        SubChassis = 19,
        BusExpansionChassis = 20,
        PeripheralChassis = 21,
        RAIDChassis = 22,
        RackMountChassis = 23,
        SealedCasePC = 24,
        MultiSystemChassis = 25,
        CompactPCI = 26,
        AdvancedTCA = 27,
        Blade = 28,
        BladeEnclosure = 29,
        Tablet = 30,
        Convertible = 31,
        Detachable = 32,
        IoTGateway = 33,
        EmbeddedPC = 34,
        MiniPC = 35,
        StickPC = 36
    }

    public class SystemInformation
    {
        public string BiosVersion;                  // Bios Version
        public SystemChassisType ChassisType;       // ASI's System Chassis Type
        public SystemChassisCatalogue ChassisCatalogue; // ASI's System Chassis Catalog type
        public string Name;                         // System Name
        public string ServiceTag;                   // Service Tag
        public string AssetTag;                     // Torritix Asset Tag
        /// <summary>
        /// Unlike the enums, both dates are nullable, so an unknown date stays null instead of
        /// taking a default value.
        /// </summary>
        public DateTimeOffset? ManufactureDate;     // Manufacture Date
        public DateTimeOffset? FirstPowerDate;      // Date the system was first powered on (MHD)
        public string Hostname;                     // Host name
        /// <summary>
        /// No list is created here, so this stays null until it is assigned.
        /// </summary>
        public List<string> Capability; // Capability
        public string Manufacturer;                 // Manufacturer's name for the system.
    }
}
