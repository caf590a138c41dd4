/*
 * Persists operation results in secure storage through a StorageWrapper with its own store name
 * and fixed store Guid. Each entry is keyed by KeyHelper.GetKey(pluginId, operationResultGuid), so
 * add and remove must receive the same pair to address one entry. GetAllAsync reads every stored
 * entry and groups the results under the plugin id string that KeyHelper.GetPluginId recovers from
 * the key, dropping the result guids from the returned data.
 */
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System.Runtime.Versioning;
using Torritix.Client.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BELVEDOR.Manager.Common;
using BELVEDOR.Storage;

namespace BELVEDOR.NotificationPlugin
{

    [SupportedOSPlatform("windows")]
    internal class OperationResultStorage : IOperationResultStorage
    {

        const StoreType SType = StoreType.OperationResult;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }


        public OperationResultStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.OperationResult.ToString(), new Guid("{035EAA96-C886-4C8D-8781-FF55C64AFB58}"));
        }

        public async Task AddAsync(Guid pluginId, Guid operationResultGuid, OperationResult operationResult)
        {
            Log.Info($"{nameof(OperationResultStorage)}.{nameof(AddAsync)} {pluginId} {operationResultGuid}");
            await StorageWrapper.AddAsync(KeyHelper.GetKey(pluginId, operationResultGuid), operationResult);
        }

        public async Task RemoveAsync(Guid pluginId, Guid operationResultGuid)
        {
            Log.Info($"{nameof(OperationResultStorage)}.{nameof(RemoveAsync)} {pluginId} {operationResultGuid}");
            // Passes true as the wrapper's second RemoveAsync argument, unlike
            // LatestResponseTypeStorage.
            await StorageWrapper.RemoveAsync(KeyHelper.GetKey(pluginId, operationResultGuid), true);
        }

        public async Task<Dictionary<string, List<OperationResult>>> GetAllAsync()
        {
            Log.Info($"{nameof(OperationResultStorage)}.GetAllAsync");
            Dictionary<string, List<OperationResult>> result = new();
            foreach (var (key, operationResult) in await StorageWrapper.GetDictionaryAsync<OperationResult>())
            {
                // The group key is the string returned by KeyHelper.GetPluginId, not a Guid, so
                // callers look results up by that string form.
                var pluginId = KeyHelper.GetPluginId(key);
                if (result.TryGetValue(pluginId, out var list))
                {
                    // Results of the same plugin accumulate in one list; with no stored entries
                    // the method returns an empty dictionary.
                    list.Add(operationResult);
                }

                else
                {
                    result.Add(pluginId, new List<OperationResult> { operationResult });
                }
            }
            return result;
        }
    }

}
