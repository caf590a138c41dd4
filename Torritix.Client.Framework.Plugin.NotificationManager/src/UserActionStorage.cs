/*
 * Persists user actions in secure storage through a StorageWrapper with its own store name and
 * fixed store Guid. Entries are keyed by KeyHelper.GetKey(pluginId, userActionGuid), so add and
 * remove must be given the same pair. GetAllAsync loads every entry and groups the actions under
 * the plugin id string returned by KeyHelper.GetPluginId, leaving out the action guids, so an
 * action read back cannot be removed by this map alone.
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
    internal class UserActionStorage : IUserActionStorage
    {

        const StoreType SType = StoreType.UserAction;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }


        public UserActionStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.UserAction.ToString(), new Guid("{E31CFC3F-715A-44F3-AEC0-4704A2C5DE08}"));
        }

        public async Task AddAsync(Guid pluginId, Guid userActionGuid, UserAction userAction)
        {
            Log.Info($"{nameof(UserActionStorage)}.{nameof(AddAsync)} {pluginId} {userActionGuid}");
            await StorageWrapper.AddAsync(KeyHelper.GetKey(pluginId, userActionGuid), userAction);
        }

        public async Task RemoveAsync(Guid pluginId, Guid userActionGuid)
        {
            Log.Info($"{nameof(UserActionStorage)}.{nameof(RemoveAsync)} {pluginId} {userActionGuid}");
            // Passes true as the wrapper's second RemoveAsync argument, as OperationResultStorage
            // does.
            await StorageWrapper.RemoveAsync(KeyHelper.GetKey(pluginId, userActionGuid), true);
        }

        public async Task<Dictionary<string, List<UserAction>>> GetAllAsync()
        {
            Log.Info($"{nameof(UserActionStorage)}.GetAllAsync");
            Dictionary<string, List<UserAction>> result = new();
            foreach (var (key, userAction) in await StorageWrapper.GetDictionaryAsync<UserAction>())
            {
                // Grouping is by the string from KeyHelper.GetPluginId, so callers need that
                // string form of a plugin id to find its actions.
                var pluginId = KeyHelper.GetPluginId(key);
                if (result.TryGetValue(pluginId, out var list))
                {
                    // Actions of one plugin collect in a single list; an empty store yields an
                    // empty dictionary.
                    list.Add(userAction);
                }

                else
                {
                    result.Add(pluginId, new List<UserAction> { userAction });
                }
            }
            return result;
        }
    }

}
