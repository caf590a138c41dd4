using System.Security.Cryptography;
using System.Text;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;

namespace Torritix.TechHub.Sdk.Common;

/// <summary>The client applications every data manager knows, and the id each one is known by.</summary>
public static class ApplicationContracts
{
    private static readonly string[] KnownApplicationNames = ["SupportAssist", "RENLABEXOrchestrator", "DDVLite"];

    /// <summary>The application's id: a name-based GUID, the same for a name on every machine.</summary>
    public static ClientAppId ApplicationGuid(string applicationName)
    {
        var hash = SHA1.HashData(Encoding.UTF8.GetBytes("DTP.ClientApplication." + applicationName));
        var bytes = hash[..16];
        bytes[7] = (byte)((bytes[7] & 0x0F) | 0x50);
        bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
        return new ClientAppId(new Guid(bytes).ToString("B"));
    }

    /// <summary>The known application of that name, with its id.</summary>
    public static ClientApplication Application(string applicationName) => new(ApplicationGuid(applicationName), applicationName);

    public static List<ClientApplication> KnownApplications { get; } =
        KnownApplicationNames.Select(n => new ClientApplication(ApplicationGuid(n), n)).ToList();
}
