namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
    public interface IBatteryController
    {
        bool Initialize();

        void Uninitialize();

        bool BatteryExisted();

        bool BmuSupported();

        string[] GetLatestDiffTables();

        bool SetLatestDiffTables(object value);

        bool SetOldTable5Data(object value);

        string GetOldTable5Data();

        bool SetTable5Data(object value);

        string GetTable5Data();

        bool SetBMUData(object value);

        string GetBMUData();

        string GetBatman3Version();

        bool SetBatteryFailure();

        string GetEPPID();

        bool SetEPPID(object value);

        bool SetBMUDataTableDiffs(object value);

        string[] GetBMUDataTableDiffs();

        string GetRawBmuData();
    }

    public interface ISystemInfo
    {
        bool CanContainBattery();
    }

    /// <summary>
    /// Values of Win32_SystemEnclosure.ChassisTypes.
    /// </summary>
    public enum ChassisTypes : ushort
    {
        Other = 1,
        Unknown = 2,
        Desktop = 3,
        LowProfileDesktop = 4,
        PizzaBox = 5,
        MiniTower = 6,
        Tower = 7,
        Portable = 8,
        Laptop = 9,
        Notebook = 10,
        Handheld = 11,
        DockingStation = 12,
        AllInOne = 13,
        SubNotebook = 14,
        SpaceSaving = 15,
        LunchBox = 16,
        MainSystemChassis = 17,
        ExpansionChassis = 18,
        SubChassis = 19,
        BusExpansionChassis = 20,
        PeripheralChassis = 21,
        StorageChassis = 22,
        RackMountChassis = 23,
        SealedCasePC = 24,
        MultiSystemChassis = 25,
        CompactPCI = 26,
        AdvancedTCA = 27,
        Blade = 28,
        BladeEnclosure = 29,
        Tablet = 30,
        Convertible = 31,
        Detachable = 32
    }
}
