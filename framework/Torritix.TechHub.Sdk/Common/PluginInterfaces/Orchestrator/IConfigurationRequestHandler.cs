using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.Orchestrator;

/// <summary>
/// Applies a client app's configuration JSON to the orchestration (038's Configuration Manager): core, app, IT-pro
/// and flag configuration.
/// </summary>
public interface IConfigurationRequestHandler
{
    Task ApplyCoreConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken);

    Task ApplyAppConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken);

    Task ApplyITProConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken);

    Task ApplyFlagConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken);
}
