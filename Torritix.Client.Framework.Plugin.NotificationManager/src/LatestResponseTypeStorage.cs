/*
 * Persists latest response types in secure storage through a StorageWrapper built with the store
 * name and a fixed store Guid. Each entry's key comes from KeyHelper.GetKey(sid, notificationId),
 * so add, update and remove address the same entry for the same pair. GetAllAsync reverses the key
 * with SplitKey to rebuild a map from sid to a map of notification id to latest response type.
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
    internal class LatestResponseTypeStorage : ILastestResponseTypeStorage
    {

        const StoreType SType = StoreType.LatestResponseType;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }


        public LatestResponseTypeStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            // The store name comes from the enum member's ToString, so renaming that member
            // changes the string handed to the wrapper.
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.LatestResponseType.ToString(), new Guid("{252A3D9D-69D7-4388-9061-C2BC95370C91}"));
        }

        public async Task AddAsync(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(AddAsync)} {notificationId} {latestResponseType}");
            await StorageWrapper.AddAsync(KeyHelper.GetKey(sid, notificationId), latestResponseType);
        }

        public async Task UpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(UpdateAsync)} {notificationId} {latestResponseType}");
            await StorageWrapper.UpdateAsync(KeyHelper.GetKey(sid, notificationId), latestResponseType);
        }

        public async Task RemoveAsync(string sid, Guid notificationId)
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(RemoveAsync)} {notificationId}");
            // Passes false as the wrapper's second RemoveAsync argument, where the other stores in
            // this plugin pass true; its effect is defined in StorageWrapper.
            await StorageWrapper.RemoveAsync(KeyHelper.GetKey(sid, notificationId), false);
        }

        public async Task<Dictionary<string, Dictionary<Guid, LatestResponseType>>> GetAllAsync()
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.GetAllAsync");
            Dictionary<string, Dictionary<Guid, LatestResponseType>> result = new();
            // Every stored entry is split back into sid and notification id; entries sharing a sid
            // end up in one inner dictionary.
            foreach (var (key, latestResponseType) in await StorageWrapper.GetDictionaryAsync<LatestResponseType>())
            {
                var (sid, notificationId) = SplitKey(key);
                if (result.TryGetValue(sid, out var dictionary))
                {
                    // Dictionary.Add throws ArgumentException if a sid and notification id pair
                    // repeats, for example two keys whose Guid parts differ only in letter case,
                    // since Guid parsing ignores case.
                    dictionary.Add(notificationId , latestResponseType);
                }

                else
                {
                    result.Add(sid, new Dictionary<Guid, LatestResponseType> { { notificationId, latestResponseType } });
                }
            }
            return result;
        }

        /*
         * note: key has the following format: <sid>_<notificationId>
         */
        private static (string, Guid) SplitKey(string key)
        {
            // Splits on every underscore, so a sid containing '_' yields more than two parts and
            // throws InvalidOperationException, failing the whole GetAllAsync; for example
            // "abc_<guid>" gives ("abc", guid), while "a_b_<guid>" gives three parts and throws.
            var split = key.Split('_');
            if (split.Length != 2)
            {
                throw new InvalidOperationException("SplitKey size is not correct");
            }
            // new Guid throws FormatException when the second part is not a valid Guid string.
            return (split[0], new Guid(split[1]));
        }

    }

}
