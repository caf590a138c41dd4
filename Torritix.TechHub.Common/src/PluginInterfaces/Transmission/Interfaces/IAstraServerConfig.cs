using Torritix.Client.Framework.Common;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission.Interfaces;

/// <summary>The plugin that says which servers the Astra transmitter uses.</summary>
public interface IAstraServerConfig : IFrameworkPlugin
{
    AstraServerUri GetServerUri();
}

/// <summary>The device registration (DMF) server and the Astra telemetry server.</summary>
public sealed record AstraServerUri(Uri DMFServerURI, Uri AstraServerURI);
