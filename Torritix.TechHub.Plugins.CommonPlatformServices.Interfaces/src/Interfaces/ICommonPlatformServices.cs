namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// The Common Platform Services plugin (047's CommonPlatformServices) as the TechHub collectors and retrievers call it.
/// </summary>
public interface ICommonPlatformServices
{
    /// <summary>First instance of <see cref="ISEeprom"/>.</summary>
    ISEeprom SEepromInstance { get; }

    /// <summary>First instance of <see cref="ISmBios"/>.</summary>
    ISmBios SmBiosInstance { get; }

    /// <summary>The batteries that the given interface can read.</summary>
    List<IBattery> EnumerateBatteries(SupportedDataRetrievalInterface retrievalInterface = SupportedDataRetrievalInterface.All);

    /// <summary>The preboot BIOS-IQ sources supported on the system.</summary>
    List<IPrebootBiosIqSource> EnumeratePrebootBiosIqSources();

    /// <summary>The raw EC MMIO BIOS-IQ event of a command class and sub command.</summary>
    byte[] GetMmioBiosIqEvents(byte commandClass, byte subCommand);

    /// <summary>The TAPP register reader of the given type.</summary>
    T GetTapp<T>() where T : class, ITappMarker;

    /// <summary>The shared Intel IPF client, or null.</summary>
    IIntelIpfClient GetIntelIpfClient();

    /// <summary>The interfaces through which this device's data can be retrieved.</summary>
    IEnumerable<SupportedDataRetrievalInterface> GetSupportedInterfaces();
}

/// <summary>The system EEPROM's reserved (diagnostic log) block, read page by page.</summary>
public interface ISEeprom
{
    ushort GetSEepromReservedBlockSize();

    ushort GetSEepromPageSize();

    byte[] ReadSEepromPage(ushort pageNumber);
}

/// <summary>A source of BIOS-IQ events logged before boot.</summary>
public interface IPrebootBiosIqSource
{
    IEnumerable<string> GetEventsJson();

    void DeleteAllRecords();
}

/// <summary>The interfaces the platform services read devices through.</summary>
public enum SupportedDataRetrievalInterface
{
    All,
    Wmi,
    SwSmi,
    BiosIntf,
    Smbios,
    EcMmio,
    MonolithicDataManager,
    MonolithicDataManagerAppx
}

public enum BatteryLocation
{
    Unknown,
    Unspecified,
    Primary,
    Secondary,
    Left,
    Right,
    Bay1,
    Bay2,
    Bay3,
    Bay4
}

public enum CapacityUnits
{
    Mah,
    Mwh,
    // 047's OsApiBattery spells the units so.
    mAh = Mah,
    mWh = Mwh
}

/// <summary>A battery as the platform services read it (047's OsApiBattery and the firmware batteries).</summary>
public interface IBattery
{
    BatteryLocation BatteryLocation { get; }
    string BatteryInstanceId { get; }
    byte[] GetBatteryRawAnalytics();
    int GetBattman3Capability();
    int GetCurrent();
    int GetCycleCount();
    int GetDesignCapacity(CapacityUnits? units = null);
    int GetDesignVoltage();
    string GetDeviceChemistry();
    string GetDeviceName();
    string GetEppid();
    int GetFullChargeCapacity(CapacityUnits? units = null);
    DateTime GetManufactureDate();
    uint GetManufacturerAccess();
    string GetManufacturerName();
    int GetRelativeStateOfCharge();
    int GetRemainingCapacity(CapacityUnits? units = null);
    int GetRevision();
    int GetSerialNumber();
    uint GetSpecificationInfo();
    int GetTemperature();
    int GetVersion();
    int GetVoltage();
    string GetStatus();
    uint GetMaximumErrorPercentageInBatteryData();
    uint GetDesignCapacityMultiplier();
    bool IsPortableBatteryActive();
    int GetChargeRateInmW();
    int GetDischargeRateInmW();
}

/// <summary>The SMBIOS battery records, looked up by the battery's serial number.</summary>
public interface ISmBios
{
    DateTime? GetBatteryManufactureDate(int serialNumber);
    string GetBatteryManufacturer(int serialNumber);
    string GetBatteryDeviceName(int serialNumber);
    string GetBatteryChemistry(int serialNumber);
    string GetBatteryEppid(int serialNumber);
    uint? GetBatteryMaximumErrorPercentInBatteryData(int serialNumber);
    uint? GetBatteryDesignCapacityMultiplier(int serialNumber);
    bool? IsPortableBatteryActive(int serialNumber);
    string GetSystemProductName();
    string GetBiosVersion();
}
