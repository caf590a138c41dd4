using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Configuration;

/// <summary>
/// A request handler's view of the stored configuration profiles: a registered client app activates the enabled profiles
/// it is associated with, and its unregistration returns them to enabled.
/// </summary>
public class ConfigurationProfileRequestHandlerHelper(IConfigurationProfilePersistence persistence, IDtpLog log)
{
    public Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct) => persistence.LoadConfigurationProfilesAsync(ct);

    /// <summary>Calls <paramref name="activate"/> for each enabled profile of the client, then marks it active.</summary>
    public async Task ActivateConfigurationProfilesForClientAsync(ClientAppId clientAppId, Func<IConfigurationProfile, CancellationToken, Task> activate, CancellationToken ct)
    {
        foreach (var profile in await ProfilesOfAsync(clientAppId, ProfileState.Enabled, ct))
        {
            await activate(profile, ct);
            await persistence.UpdateConfigurationProfileStateAsync(profile.ProfileId, ProfileState.Active, ct);
            log.Debug($"Activated configuration profile {profile.Name} for {clientAppId}");
        }
    }

    /// <summary>Returns each active profile of the client to enabled, then calls <paramref name="deactivate"/> for it.</summary>
    public async Task DisableConfigurationProfilesForClientAsync(ClientAppId clientAppId, Func<IConfigurationProfile, CancellationToken, Task> deactivate, CancellationToken ct)
    {
        foreach (var profile in await ProfilesOfAsync(clientAppId, ProfileState.Active, ct))
        {
            await persistence.UpdateConfigurationProfileStateAsync(profile.ProfileId, ProfileState.Enabled, ct);
            await deactivate(profile, ct);
            log.Debug($"Deactivated configuration profile {profile.Name} for {clientAppId}");
        }
    }

    private async Task<List<IConfigurationProfile>> ProfilesOfAsync(ClientAppId clientAppId, ProfileState state, CancellationToken ct)
        => (await persistence.LoadConfigurationProfilesAsync(ct))
            .Where(p => p.State == state && p.AssociatedClientApplications.Any(c => c.Id == clientAppId))
            .ToList();
}
