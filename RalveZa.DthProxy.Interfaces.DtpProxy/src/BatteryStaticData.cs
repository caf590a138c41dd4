using System;
using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // Physical location of the battery on device (generally only C-series). All enum cases must be same as what is defined in DTP.
    public enum BatteryLocation
    {
        /// <summary>
        /// Numbers are fixed to match DTP, so the gap between 4 and 17 must stay; renumbering would
        /// misread received values.
        /// </summary>
        InvalidLocation = 0,
        LeftBayBattery = 1,
        RightBayBattery = 2,
        PrimaryBattery = 3,
        SecondaryBattery = 4,
        DockLeftBattery = 17,
        DockRightBattery = 18,
        DockPrimaryBattery = 19,
        DockSecondaryBattery = 20,
    };

    public class BatteryStaticData
    {
        public string LocationInText; // The readable string for the Role enum. Possible values: PrimaryBattery, SecondaryBattery, DockedPrimaryBattery, and DockedSecondaryBattery.
        /// <summary>
        /// LocationInText is the readable form of this value; keep the two in step when either is
        /// set.
        /// </summary>
        public BatteryLocation Location;
        public List<string> Capability;
        /// <summary>
        /// Capacities come in both mAh and mWh as separate nullable fields; either of a pair may be
        /// null.
        /// </summary>
        public int? FullChargeCapacityInmAh; // The FullChargeCapacity in mAh.
        public int? FullChargeCapacityInmWh; // The FullChargeCapacity in mWh.
        public int? DesignCapacityInmAh; // the DesignCapacity in mAh.
        public int? DesignCapacityInmWh; // the DesignCapacity in mWh.
        public int? DesignVoltageInmV; // rated Design Voltage
        public int? SerialNumber; // Battery manufacture serial number.
        public int? BattmanCapability; // capabilities
        public DateTimeOffset? ManufactureDate; // the manufacture date of battery
        public uint? SpecificationInfo; // Battery Revision, ECN. If provided, first byte is revision and second byte is ECN.
        public int? Version; // The version number of the information structure. If battery serial number is available, the value will be 2.
        public int? Revision; // The revision number of this information structure. Should agree with the version. This is used to track implementation changes.
        public string Manufacturer; // Manufacturer's name for the battery.
        public string Name; // Device name as appeared in the game BIOS
        public string Chemistry; // The manufacturer's chemistry description.
        public string Eppid;
        public string Description;
    }
}
