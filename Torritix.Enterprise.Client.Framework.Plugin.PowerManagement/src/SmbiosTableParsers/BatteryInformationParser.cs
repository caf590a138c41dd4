/*
 * Copies each field of a parsed SMBIOS portable-battery table onto a BatteryInformation as it
 * stands, with no conversion or checks; dst is only written, never read.
 */
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTables;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    internal static class BatteryInformationParser
    {
        public static void FromSmbiosTable(this BatteryInformation dst, SmbiosTablePortableBattery t)
        {
            dst.Location = t.Location;
            dst.Manufacturer = t.Manufacturer;
            dst.ManufactureDate = t.ManufactureDate;
            dst.SerialNumber = t.SerialNumber;
            dst.DeviceName = t.DeviceName;
            dst.DeviceChemistry = t.DeviceChemistry;
            dst.DesignCapacity = t.DesignCapacity;
            dst.DesignVoltage = t.DesignVoltage;
            dst.MaximumErrorInBatteryData = t.MaximumErrorInBatteryData;
            dst.DesignCapacityMultiplier = t.DesignCapacityMultiplier;
            // On BatteryInformation, BatteryNumber is the key of the PowerManagement index map and
            // SerialNumber is parsed as hex there, so both must be copied intact.
            dst.BatteryNumber = t.BatteryNumber;
            dst.PiecePartId = t.PiecePartId;
            dst.IsActive = t.IsActive;
        }
    }
}
