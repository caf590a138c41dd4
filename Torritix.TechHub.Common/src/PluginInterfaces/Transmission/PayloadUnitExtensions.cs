using Newtonsoft.Json;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Sdk.Common.Extensions;

/// <summary>Payload units as the transmission store keeps them, one JSON line each.</summary>
public static class PayloadUnitExtensions
{
    private static readonly JsonSerializerSettings Settings = new() { TypeNameHandling = TypeNameHandling.Auto };

    public static PayloadUnit DeserializeFromDb(string line) => JsonConvert.DeserializeObject<PayloadUnit>(line, Settings)!;
}
