using System.Data;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.DataManager;

/// <summary>
///     The data manager's configuration profiles: their definitions as the data manager gives them, their state kept in
///     the profiles table (a profile's stored state outlives a restart).
/// </summary>
internal sealed class ConfigurationProfileDataManagerHelper(IDataTable table, IEnumerable<ConfigurationProfile> profiles,
    Func<string, object, CancellationToken, ValueTask<IDbDataParameter>> createParameterAsync)
{
    private readonly List<ConfigurationProfile> _profiles = profiles.ToList();

    /// <summary>Stores each profile not stored yet with its given state.</summary>
    public async Task AddProfilesAsync(CancellationToken ct)
    {
        foreach (var profile in _profiles)
        {
            if (await ReadStateAsync(profile.ProfileId, ct) == null)
            {
                await table.CreateRecordAsync([await createParameterAsync("ProfileId", profile.ProfileId, ct), await createParameterAsync("State", (int)profile.State, ct)], ct);
            }
        }
    }

    public async Task<ProfileState> GetProfileStateAsync(ProfileId profileId, CancellationToken ct)
        => await ReadStateAsync(profileId, ct) ?? throw new KeyNotFoundException($"Unknown configuration profile {profileId}");

    public async Task<bool> UpdateConfigurationProfileStateAsync(ProfileId profileId, ProfileState state, CancellationToken ct)
        => await table.UpdateRecordAsync(await createParameterAsync("ProfileId", profileId, ct), [await createParameterAsync("State", (int)state, ct)], ct) == 1;

    public async Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct)
    {
        var result = new List<IConfigurationProfile>();
        foreach (var profile in _profiles)
        {
            result.Add(new ConfigurationProfile
            {
                ProfileId = profile.ProfileId, ProfileName = profile.ProfileName, DatatypeIds = profile.DatatypeIds,
                AssociatedClientApplications = profile.AssociatedClientApplications,
                State = await ReadStateAsync(profile.ProfileId, ct) ?? profile.State
            });
        }

        return result;
    }

    private async Task<ProfileState?> ReadStateAsync(ProfileId profileId, CancellationToken ct)
    {
        using var dataSet = await table.ReadRecordAsync([(await createParameterAsync("ProfileId", profileId, ct), "=")], cancellationToken: ct);
        var row = dataSet.Tables[0].AsEnumerable().FirstOrDefault();
        return row == null ? null : (ProfileState)row.GetIntegerField("State");
    }
}
