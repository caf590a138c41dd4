/*
 * Named numeric codes for reading SMBIOS tables and for BIOS calling-interface requests: table
 * handles and type numbers, class selectors and subcommands for thermal, battery and keyboard
 * illumination requests, bit masks for battery and BIOS flag fields, and value sets for charging
 * modes, battery chemistry and sensor modes. Each enum fixes its underlying type (byte, ushort or
 * uint), so a cast lines up with the width of the field it is compared with or written to. Members
 * without an explicit value continue from the previous one, so inserting a member shifts every
 * value after it.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios
{
    /// <summary>
    /// SMBIOS Table Handle numbers
    /// </summary>
    public enum SmbiosTableHandleEnum : ushort
    {
        /// <summary>
        /// Same value as BATTERY_BASE_SMB_HANDLE in SmbiosTableParser, whose mask test on inactive
        /// tables looks for these bits in a handle.
        /// </summary>
        PortableBattery = 0x1600,
        MiscellaneousBiosFlags = 0xB100,
        CallingInterface = 0xDA00
    }

    /// <summary>
    /// SMBIOS Table Types.
    /// </summary>
    public enum SmbiosTableTypeEnum : byte
    {
        BiosInformation = 0,
        SystemInformation = 1,
        EnclosureOrChassisType = 3,
        OemStrings = 11,
        PortableBattery = 22,
        TemperatureProbe = 28,
        /// <summary>
        /// Type 126 has no single table class; SmbiosTableParser picks battery or generic parsing
        /// for it from the table's length and handle.
        /// </summary>
        InactiveTable = 126,
        MiscellaneousBiosFlags = 177,
        RevisionsAndIds = 208,
        CallingInterface = 218,
        ProbeCustomization = 220
    };
    
    /// <summary>
    /// Class Selector values for thermal settings
    /// </summary>
    public enum ThermalClassSelectEnum: ushort
    {
        USTT = 19
    }

    /// <summary>
    /// Settings for Ustt Thermal Mode.
    /// </summary>
    public enum ThermalClassSettingsEnum : byte
    {
        GetThermalInformation = 0,
        SetThermalMode
    }

    /// <summary>
    /// Class Selector values for Battery mode settings 
    /// </summary>
    public enum BatteryClassSelectEnum : ushort
    {
        SetDesktopBatteryMode = 16,
        GetDesktopBatteryMode,
        GetBatteryInfoEx,
        SetBatteryInfoEx
    }

    /// <summary>
    /// Masks for desktop battery mode
    /// </summary>
    public enum BatteryInformationBitMasks : uint
    {
        StandardCharge = 0x01,
        ExpressCharge = 0x02,
        PredominatelyAcUse = 0x04,
        AutoMode = 0x08,
        CustomMode = 0x10,
        PermanentLongLifeMode = 0x20,
        AdvancedChargeMode = 0x40,
        /// <summary>
        /// From here on, members reuse values already given above, so each mask only makes sense
        /// against the field it is tested on, and Enum.ToString on such a value may return any of
        /// the names that share it.
        /// </summary>
        HealthInformationAvailable = 0x00000001,
        FailureInformationAvailable = 0x00000002,
        FlagHigh = 0x00000001,
        FlagLow = 0x00000002,
        FlagCritical = 0x00000004,
        FlagCharging = 0x00000008,
        FlagNoBatteryInstalled = 0x00000080,
        /// <summary>
        /// The low 15 bits hold a count and bit 15 is a separate unit flag; for a field value of
        /// 0x8005, masking with ChargeTimeRemaining gives 5 and masking with ChargeTimeUnit gives
        /// 0x8000.
        /// </summary>
        ChargeTimeRemaining = 0x00007FFF,
        ChargeTimeUnit = 0x00008000
    }

    /// <summary>
    /// Values indicating which semantic of the battery is used
    /// </summary>
    public enum BatteryInfoExEnum : byte
    {
        BatteryChargingMode = 0,
        BatteryLocation,
        BatteryCapability,
        BatteryProperty,
        PeakShift
    }

    /// <summary>
    /// Values relating to charging mode
    /// </summary>
    public enum BatteryChargingModeEnum : byte
    {
        Reserved = 0,
        /// <summary>
        /// Modes 1 through 7 follow the order of the mask bits 0x01 through 0x40 in
        /// BatteryInformationBitMasks, so mode n lines up with bit 1 &lt;&lt; (n - 1);
        /// AdvancedCharge = 7 lines up with 0x40.
        /// </summary>
        StandardCharge = 1,
        ExpressCharge,
        PredominatelyAcUse,
        Auto,
        Custom,
        PermanentLongLife,
        AdvancedCharge,
        Unknown = 255
    }

    /// <summary>
    /// Values indicating the charging setting.
    /// </summary>
    public enum BatteryChargeSettingEnum : byte
    {
        ChargeMode = 0,
        PeakShift
    }

    /// <summary>
    /// Miscellaneous BIOS feature flag values
    /// </summary>
    public enum MiscellaneousBiosFeatureEnum : ushort
    {
        RemoteBiosUpdateSupported                           = 0x0001,
        AcpiWmiSupported                                    = 0x0002,
        LomCableDetectSupported                             = 0x0004,
        KeyboardIlluminationSupported                       = 0x0008,
        KeyboardIlluminationMethod                          = 0x0010,
        SystemIsAllTerrainGrade                             = 0x0020,
        BssSupported                                        = 0x0040,
        BiosSupportsAlternateLockingMechanism               = 0x0080,
        BlackTopHardwarePresent                             = 0x0100,
        /// <summary>
        /// Unlike the single-bit members above, this is a two-bit mask; AND it with the flags word
        /// and compare the result against PciEnumerationMethodEnum.
        /// </summary>
        PciEnumerationMethod                                = 0x0600
    }

    /// <summary>
    /// PCI Enumeration Method Values.
    /// </summary>
    public enum PciEnumerationMethodEnum : ushort
    {
        /// <summary>
        /// Values are already shifted into bits 9 and 10, so flags 0x0243 &amp; 0x0600 gives
        /// 0x0200, which is BreadthFirst, with no further shifting.
        /// </summary>
        Unknown                                             = 0x0000,
        BreadthFirst                                        = 0x0200,
        DepthFirst                                          = 0x0400,
        Reserved                                            = 0x0600
    }

    /// <summary>
    /// Device class selectors for keyboard illumination
    /// </summary>
    public enum KeyboardIlluminationClassSelectEnum : ushort
    {
        GetKeyboardIllumination = 11
    }

    public enum KeyboardIlluminationSubcommands : byte
    {
        GetFeatureInformation = 0,
        GetCurrentState,
        SetNewState
    }

    public enum KeyboardIlluminationEnum : byte
    {
        TaskLights = 0,
        KeyboardBacklighting,
        Unsupported,
    }

    public enum CallingInterfaceClassValueEnum : ushort
    {
        DA_CLASS_00 = 0,
        DA_CLASS_01,
        DA_CLASS_04 = 0x0004,
        DA_CLASS_08 = 0x0008,
        DA_CLASS_17 = 0x0011
    }

    public enum PortableBatteryDeviceChemistryEnum : byte
    {
        Other = 0x01,
        Unknown,
        Lead_Acid,
        Nickel_Cadmium,
        Nickel_metal_hydride,
        Lithium_Ion,
        Zinc_air,
        Lithium_Polymer,
    }   

    public enum AmbientLightSensorModes : uint
    {
        Disabled                        = 0,
        Enabled                         = 1,
        Unknown                         = 255,       
    }
}
