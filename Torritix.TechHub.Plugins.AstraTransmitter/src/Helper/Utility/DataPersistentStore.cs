/*
 * Connects static cache callbacks to a persistent key-value store. The constructor registers
 * GetData and UpdateData with DataPersistentStorageSubscriber, so cache reads and changes raised
 * there use the wrapped store. Both methods take one static lock that every instance shares.
 */
using System;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Plugins.Helper.Utility;

/// <summary>
/// Class to handle operations related to data persistence.
/// </summary>
internal class DataPersistentStore
{
    private readonly PersistentStore _persistentStore;
    /// <summary>
    /// Static, so reads and writes from any instance are serialized against each other.
    /// </summary>
    private static readonly object _dataPersistentStoreDataLock = new();

    /// <summary>
    /// Creates the store and subscribes it to the cache callbacks.
    /// </summary>
    /// <param name="persistentStore"></param>
    public DataPersistentStore(PersistentStore persistentStore)
    {
        _persistentStore = persistentStore;
        DataPersistentStorageSubscriber.GetCache += GetData;
        DataPersistentStorageSubscriber.OnCacheModification += UpdateData;
    }

    /// <summary>
    /// GetData
    /// </summary>
    /// <param name="key"></param>
    /// <returns>string</returns>
    public string GetData(string key)
    {
        try
        {
            lock (_dataPersistentStoreDataLock)
            {
                // An absent key skips the read and falls through to return null.
                if (_persistentStore.ContainsKey(key))
                {
                    return _persistentStore.GetValue<string>(key);
                }
            }
        }
        catch (Exception ex)
        {
            SDKLogger.Error($"{nameof(DataPersistentStore)}: {nameof(GetData)}. Accessing {key} from persistent store. {ex?.Message}", LoggerComponentName.SDK);
        }
        // Null means the key was absent or the read threw and was logged.
        return null;
    }

    /// <summary>
    /// UpdateData
    /// </summary>
    /// <param name="key"></param>
    /// <param name="transmissionConfiguration"></param>
    public void UpdateData(string key, string transmissionConfiguration)
    {
        // Holding the lock across removal and write keeps GetData from seeing the key missing
        // between the two steps.
        lock (_dataPersistentStoreDataLock)
        {
            if (_persistentStore.ContainsKey(key))
            {
                _persistentStore.Remove(key);
            }
            _persistentStore.SetValue(key, transmissionConfiguration);
            SDKLogger.Debug($"UpdateData: Last updated data is {transmissionConfiguration}", LoggerComponentName.SDK);
        }
    }
}
