using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;

namespace Torritix.Client.Framework.Plugin.SecureStorage
{
    /// <summary>
    /// Keeps each dictionary as one JSON file: &lt;agent data&gt;/SecureStorage/&lt;sid or Machine&gt;/&lt;dictionary id&gt;.json.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.SystemCore, Version = PluginVersion)]
    [Descriptor(Description = "Secure data storage")]
    [Publisher(Name = "Torritix Inc", Website = "https://torritix.example", Support = "Contact DCF Team.")]
    [PublishedInterface(typeof(ISecureDataStorageAsync))]
    public class SecureStoragePlugin : IAgentPlugin, ISecureDataStorageAsync
    {
        private const string PluginId = "{5C3E1A7B-2F64-4C8E-9B1D-6A0F3E8D2C41}";
        private const string PluginName = "Secure Storage Plugin";
        private const string PluginVersion = "1.0.0";
        private readonly string _root;
        private readonly ILog _log;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public SecureStoragePlugin(IAgent agent)
        {
            _log = agent.CreateLog("SecStor", typeof(SecureStoragePlugin));
            _root = Path.Combine(agent.AgentConfig.AgentDataDirectory, "SecureStorage");
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = "Secure data storage",
        };

        public void OnStartPlugin() => _log.Info($"{nameof(SecureStoragePlugin)} started, folder {_root}");

        public void OnStopPlugin() => _log.Info($"{nameof(SecureStoragePlugin)} stopped");

        public async Task<string?> GetAsync(string? sid, Guid dictionaryId, string key)
            => (await GetAllAsync(sid, dictionaryId)).TryGetValue(key, out string value) ? value : null;

        public Task SetAsync(string? sid, Guid dictionaryId, string key, string value)
            => ChangeAsync(sid, dictionaryId, values => { values[key] = value; return true; });

        public Task<bool> RemoveAsync(string? sid, Guid dictionaryId, string key)
            => ChangeAsync(sid, dictionaryId, values => values.Remove(key));

        public async Task<Dictionary<string, string>> GetAllAsync(string? sid, Guid dictionaryId)
        {
            await _lock.WaitAsync();
            try
            {
                return Read(FileOf(sid, dictionaryId));
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task<bool> ChangeAsync(string? sid, Guid dictionaryId, Func<Dictionary<string, string>, bool> change)
        {
            await _lock.WaitAsync();
            try
            {
                string file = FileOf(sid, dictionaryId);
                Dictionary<string, string> values = Read(file);
                bool changed = change(values);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(values));
                File.Move(file + ".tmp", file, true);
                return changed;
            }
            finally
            {
                _lock.Release();
            }
        }

        private string FileOf(string? sid, Guid dictionaryId)
        {
            string scope = string.IsNullOrWhiteSpace(sid) ? "Machine" : sid;
            if (scope.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || scope.Contains(".."))
            {
                throw new ArgumentException($"Invalid sid {sid}", nameof(sid));
            }

            return Path.Combine(_root, scope, dictionaryId.ToString("D") + ".json");
        }

        private static Dictionary<string, string> Read(string file)
            => File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new() : new();
    }
}
