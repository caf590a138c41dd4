using System;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;

namespace Torritix.Client.Framework.Plugin.Preference
{
    /// <summary>
    /// Keeps each user's preference documents, by preference id, in that user's secure storage.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.LowAgent, Version = PluginVersion)]
    [Descriptor(Description = "User preferences")]
    [Publisher(Name = "Torritix Inc", Website = "https://torritix.example", Support = "Contact DCF Team.")]
    [PublishedInterface(typeof(IPreference))]
    [PublishedUnelevatedInterface(typeof(IPreferenceUnelevated))]
    [PluginRequires(Id = "{5C3E1A7B-2F64-4C8E-9B1D-6A0F3E8D2C41}", Version = "1.0.0")]
    public class PreferencePlugin : IAgentPlugin, IPreference, IPreferenceUnelevated
    {
        private const string PluginId = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}";
        private const string PluginName = "Preference Plugin";
        private const string PluginVersion = "1.0.0";
        private static readonly Guid PreferencesDictionaryId = new Guid("{3F0B8C52-77A1-4D2E-A6C9-1B5E4D7F9A20}");
        private readonly IAgent _agent;
        private readonly ILog _log;

        public PreferencePlugin(IAgent agent)
        {
            _agent = agent;
            _log = agent.CreateLog("PrefPgn", typeof(PreferencePlugin));
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = "User preferences",
        };

        public void OnStartPlugin() => _log.Info($"{nameof(PreferencePlugin)} started");

        public void OnStopPlugin() => _log.Info($"{nameof(PreferencePlugin)} stopped");

        /// <summary>
        /// A preference the user has not set reads as an empty document.
        /// </summary>
        public async Task<string?> GetUserPreferenceAsync(string sid, Guid preferenceId)
            => await Storage(sid).GetAsync(sid, PreferencesDictionaryId, preferenceId.ToString("D")) ?? string.Empty;

        public Task SetUserPreferenceAsync(string sid, Guid preferenceId, string preferenceData)
            => Storage(sid).SetAsync(sid, PreferencesDictionaryId, preferenceId.ToString("D"), preferenceData);

        public async Task<bool> UserPreferenceExistAsync(string sid, Guid preferenceId)
            => await Storage(sid).GetAsync(sid, PreferencesDictionaryId, preferenceId.ToString("D")) != null;

        public async Task DeleteUserPreferenceAsync(string sid, Guid preferenceId)
            => await Storage(sid).RemoveAsync(sid, PreferencesDictionaryId, preferenceId.ToString("D"));

        /// <summary>
        /// The machine's preferences stand in the storage's machine scope (no SID); one never set reads as null.
        /// </summary>
        public Task<string?> GetSystemPreferenceAsync(Guid preferenceId)
            => SecureStorage().GetAsync(null, PreferencesDictionaryId, preferenceId.ToString("D"));

        public async Task<bool> SystemPreferenceExistAsync(Guid preferenceId)
            => await GetSystemPreferenceAsync(preferenceId) != null;

        private ISecureDataStorageAsync Storage(string sid)
        {
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new ArgumentException("A user SID is needed", nameof(sid));
            }

            return SecureStorage();
        }

        private ISecureDataStorageAsync SecureStorage()
            => _agent.PluginManager.FindPluginByType<ISecureDataStorageAsync>()
               ?? throw new InvalidOperationException("Secure storage plugin not found");
    }
}
