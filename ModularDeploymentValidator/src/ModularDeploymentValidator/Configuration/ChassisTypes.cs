namespace ModularDeploymentValidator.Configuration
{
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

    /// <summary>
    /// Processor family from PROCESSOR_IDENTIFIER: 1 when it names Intel64, else 0.
    /// </summary>
    public enum ProcessorIdentifierType
    {
        AMD64 = 0,
        Intel64 = 1
    }
}
