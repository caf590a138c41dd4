namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// The Common Platform Services plugin (047's CommonPlatformServices) as the TechHub collectors and retrievers call it.
/// </summary>
public interface ICommonPlatformServices
{
    /// <summary>First instance of <see cref="ISEeprom"/>.</summary>
    ISEeprom SEepromInstance { get; }

    /// <summary>The preboot BIOS-IQ sources supported on the system.</summary>
    List<IPrebootBiosIqSource> EnumeratePrebootBiosIqSources();

    /// <summary>The raw EC MMIO BIOS-IQ event of a command class and sub command.</summary>
    byte[] GetMmioBiosIqEvents(byte commandClass, byte subCommand);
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
