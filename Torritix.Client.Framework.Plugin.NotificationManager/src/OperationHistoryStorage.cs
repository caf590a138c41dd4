/*
 * Persists one OperationHistoryState per notification id in secure storage through a
 * StorageWrapper with its own store name and fixed store Guid. Keys are plain Guid.ToString()
 * output, used alike by add, update and remove. GetAllAsync parses each key back with new Guid to
 * rebuild the map, so the key format written here and the parse there must stay in step.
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
    internal class OperationHistoryStorage : IOperationHistoryStorage
    {

        const StoreType SType = StoreType.OperationHistory;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }


        public OperationHistoryStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.OperationHistory.ToString(), new Guid("{CC05AE46-D0AF-48B9-BCC8-D32A65AB203A}"));
        }

        public async Task AddAsync(Guid notificationId, OperationHistoryState operationHistoryState)
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(AddAsync)} {notificationId}");
            // Guid.ToString() gives the default "D" form, 32 lowercase hex digits in 8-4-4-4-12
            // groups with hyphens; UpdateAsync and RemoveAsync use the same form.
            var key = notificationId.ToString();
            await StorageWrapper.AddAsync(key, operationHistoryState);
        }

        public async Task UpdateAsync(Guid notificationId, OperationHistoryState operationHistoryState)
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(UpdateAsync)} {notificationId}");
            var key = notificationId.ToString();
            await StorageWrapper.UpdateAsync(key, operationHistoryState);
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(RemoveAsync)} {notificationId}");
            var key = notificationId.ToString();
            // Passes true as the wrapper's second RemoveAsync argument, as the other id-keyed
            // stores do.
            await StorageWrapper.RemoveAsync(key, true);
        }

        public async Task<Dictionary<Guid, OperationHistoryState>> GetAllAsync()
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.GetAllAsync");
            Dictionary<Guid, OperationHistoryState> result = new();
            foreach (var (key, operationHistoryState) in await StorageWrapper.GetDictionaryAsync<OperationHistoryState>())
            {
                // new Guid throws FormatException on a key that is not a Guid, and Add throws
                // ArgumentException if two keys parse to the same Guid, so one bad entry fails the
                // whole load.
                result.Add(new Guid(key), operationHistoryState);
            }
            return result;
        }
    }

}
