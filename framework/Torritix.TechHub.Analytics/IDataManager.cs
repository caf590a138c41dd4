using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Analytics;

/// <summary>The analytics data manager as the analytics managers reach it: custom alert requests, datatype states, configuration profiles.</summary>
public interface IDataManager : IAgentPlugin
{
    Task SaveCustomAlertRequestAsync(CustomAlertRequestData request, CancellationToken cancellationToken);

    Task RemoveCustomAlertRequestAsync(CustomAlertRequestId requestId, CancellationToken cancellationToken);

    Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken cancellationToken);

    Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState datatypeState, CancellationToken cancellationToken);

    Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken cancellationToken);

    Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct);
}
