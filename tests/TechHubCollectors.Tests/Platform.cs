using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace TechHubCollectors.Tests;

// The platform services as the tests hand them to the retrievers: what each test sets, nothing else.
internal sealed class Platform : ICommonPlatformServices
{
    public ISEeprom SEepromInstance { get; init; } = null!;
    public ISmBios SmBiosInstance => null!;
    public List<IBattery> Batteries { get; init; } = [];
    public Func<byte, byte, byte[]> Mmio { get; init; } = (_, _) => [];
    public List<IBattery> EnumerateBatteries(SupportedDataRetrievalInterface retrievalInterface) => Batteries;
    public List<IPrebootBiosIqSource> EnumeratePrebootBiosIqSources() => [];
    public byte[] GetMmioBiosIqEvents(byte commandClass, byte subCommand) => Mmio(commandClass, subCommand);
    public T GetTapp<T>() where T : class, ITappMarker => null!;
    public IIntelIpfClient GetIntelIpfClient() => null!;
    public IEnumerable<SupportedDataRetrievalInterface> GetSupportedInterfaces() => [];
}
