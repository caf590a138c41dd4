using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;

namespace BELVEDOR.Storage
{
    /// <summary>
    /// One named store (the machine's dictionary <c>storeId</c> in secure storage) of JSON values, written with
    /// their types so that interface-typed members read back. The storage plugin is looked up at each call;
    /// while it is missing, writes are dropped with an error and reads give nothing.
    /// </summary>
    public class StorageWrapper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly ILog _log;
        private readonly Func<ISecureDataStorageAsync> _getStoragePluginFunc;
        private readonly string _storeName;
        private readonly Guid _storeId;

        public StorageWrapper(ILog log, Func<ISecureDataStorageAsync> getStoragePluginFunc, string storeName, Guid storeId)
        {
            _log = log;
            _getStoragePluginFunc = getStoragePluginFunc;
            _storeName = storeName;
            _storeId = storeId;
        }

        public Task AddAsync<T>(string key, T value) => SetAsync(key, value);

        public Task UpdateAsync<T>(string key, T value) => SetAsync(key, value);

        /// <summary>
        /// With <paramref name="mustExist"/>, a key that is not there is logged as a warning.
        /// </summary>
        public async Task RemoveAsync(string key, bool mustExist)
        {
            ISecureDataStorageAsync storage = GetStorage();
            if (storage != null && !await storage.RemoveAsync(null, _storeId, key) && mustExist)
            {
                _log.Warning($"{_storeName}: {key} not found to remove");
            }
        }

        public async Task<Dictionary<string, T>> GetDictionaryAsync<T>()
        {
            ISecureDataStorageAsync storage = GetStorage();
            if (storage == null)
            {
                return new Dictionary<string, T>();
            }

            return (await storage.GetAllAsync(null, _storeId))
                .ToDictionary(pair => pair.Key, pair => JsonConvert.DeserializeObject<T>(pair.Value, Settings));
        }

        public async Task<List<T>> GetListAsync<T>() => (await GetDictionaryAsync<T>()).Values.ToList();

        private async Task SetAsync<T>(string key, T value)
        {
            ISecureDataStorageAsync storage = GetStorage();
            if (storage != null)
            {
                await storage.SetAsync(null, _storeId, key, JsonConvert.SerializeObject(value, typeof(T), Settings));
            }
        }

        private ISecureDataStorageAsync GetStorage()
        {
            ISecureDataStorageAsync storage = _getStoragePluginFunc();
            if (storage == null)
            {
                _log.Error($"{_storeName}: secure storage plugin not found");
            }

            return storage;
        }
    }

    /// <summary>
    /// Store keys of two parts, "&lt;first&gt;_&lt;second&gt;".
    /// </summary>
    public static class KeyHelper
    {
        public static string GetKey(string sid, Guid id) => $"{sid}_{StorageHelper.ToLower(id)}";

        public static string GetKey(Guid pluginId, Guid id) => GetKey(StorageHelper.ToLower(pluginId), id);

        /// <summary>The first part of a key: the plugin id.</summary>
        public static string GetPluginId(string key) => key.Substring(0, key.IndexOf('_'));
    }

    public static class StorageHelper
    {
        public static string ToLower(Guid id) => id.ToString("D").ToLowerInvariant();
    }
}
