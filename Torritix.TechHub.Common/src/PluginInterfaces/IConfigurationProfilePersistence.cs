using Torritix.TechHub.Configuration;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;

namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>Defines an interface for persisting configuration profiles and their state.</summary>
public interface IConfigurationProfilePersistence
{
    /// <summary>Updates the state of a configuration profile.</summary>
    /// <param name="configurationProfileId">The profile id.</param>
    /// <param name="profileState">The new state.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if the state was updated.</returns>
    Task<bool> UpdateConfigurationProfileStateAsync(ProfileId configurationProfileId, ProfileState profileState, CancellationToken cancellationToken);

    /// <summary>Loads the stored configuration profiles.</summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The configuration profiles.</returns>
    Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken cancellationToken);

    /// <summary>Gets the state of a configuration profile.</summary>
    /// <param name="profileId">The profile id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The profile state.</returns>
    Task<ProfileState> GetProfileStateAsync(ProfileId profileId, CancellationToken cancellationToken);
}
