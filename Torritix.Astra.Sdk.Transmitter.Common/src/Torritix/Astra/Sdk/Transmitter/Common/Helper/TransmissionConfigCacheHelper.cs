/*
 * Keeps a process-wide copy of the transmission configuration in a static field. It mirrors that
 * copy's orchestration, serialization and endpoint parts into the CachePolicy memory cache, and
 * persists the copy as JSON through the DataPersistentStorageSubscriber delegates under one fixed
 * key. LoadTransmissionCacheConfig restores the copy at start-up and re-registers its
 * orchestration and serialization parts while they are unexpired, using the minutes left.
 * AddOrUpdateTransmissionConfigCache merges freshly fetched configuration into the copy and
 * restarts expiries. It writes the copy back only when a change marked for persistence occurred.
 */
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Newtonsoft.Json;
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    internal class TransmissionConfigCacheHelper
    {
        /// <summary>
        /// The shared copy that AddOrUpdate returns and Load replaces wholesale; stored JSON of the
        /// literal null leaves it null until AddOrUpdate recreates it.
        /// </summary>
        public static TransmissionConfigInfo localTransmissionConfigCache = new TransmissionConfigInfo();
        /// <summary>
        /// Fixed key under which the JSON copy is read and written through the persistent storage
        /// delegates.
        /// </summary>
        private const string PersistentStorageKeyName = "TXConfiguration";

        public static bool LoadTransmissionCacheConfig()
        {
            try
            {
                // Without a registered GetCache delegate nothing is loaded and the method returns
                // false.
                if (DataPersistentStorageSubscriber.GetCache != null)
                {
                    string strTransmitConfigInfo = DataPersistentStorageSubscriber.GetCache(PersistentStorageKeyName);

                    if (!string.IsNullOrEmpty(strTransmitConfigInfo))
                    {
                        // A deserialization error lands in the catch below, where it is logged and
                        // the method returns false.
                        localTransmissionConfigCache = JsonConvert.DeserializeObject<TransmissionConfigInfo>(strTransmitConfigInfo);

                        if (localTransmissionConfigCache is not null)
                        {
                            OrchestrationConfiguration orchConfig = localTransmissionConfigCache.OrchestrationConfig;

                            // Only unexpired parts go into memory; an expired part stays in the
                            // field but is not registered.
                            if (orchConfig is not null && orchConfig.ExpiryDateTime > DateTime.Now)
                            {
                                // CacheTimeInMinutes is rewritten to the remaining lifetime,
                                // truncated toward zero: an expiry 90.7 minutes away gives 90.
                                orchConfig.CacheTimeInMinutes = (int)(orchConfig.ExpiryDateTime - DateTime.Now).TotalMinutes;
                                CachePolicy.Instance.AddOrchestrationConfigToMemoryCache(orchConfig);
                            }

                            // serialization config case
                            SerializationConfiguration serializationConfig = localTransmissionConfigCache.SerializationConfig;
                            if (serializationConfig is not null && serializationConfig.ExpiryDateTime > DateTime.Now)
                            {
                                serializationConfig.CacheTimeInMinutes = (int)(serializationConfig.ExpiryDateTime - DateTime.Now).TotalMinutes;
                                CachePolicy.Instance.AddSerializationConfigToMemoryCache(serializationConfig);
                            }

                            // True means a non-null copy was read, even if every part had expired
                            // and none was registered.
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SDKLogger.Error("Failed to load local transmission cache.", e, LoggerComponentName.TXSDK);

            }
            return false;
        }
        public static TransmissionConfigInfo AddOrUpdateTransmissionConfigCache(TransmissionConfigInfo config)
        {
            // Marks whether the copy changed in a way that must be written back; refreshing an
            // already cached part on its own does not set it.
            bool pesistentStorageModification = false;
            if (config == null)
            {
                // A null argument throws before the shared copy is touched.
                throw new Exception("Transmission configurations have not loaded from api.");
            }
            if(localTransmissionConfigCache==null)
            {
                localTransmissionConfigCache = new TransmissionConfigInfo();
            }
            // An empty group key leaves the stored key and Enable flag as they were.
            if (!string.IsNullOrEmpty(config.ConfigurationGroupKey))
            {
                pesistentStorageModification = true;
                localTransmissionConfigCache.ConfigurationGroupKey = config.ConfigurationGroupKey;
                localTransmissionConfigCache.Enable = config.Enable;
            }

            if (config.OrchestrationConfig != null && config.OrchestrationConfig.ShouldUseCache)
            {
                // When the new part says to use the cache, its values are copied onto the existing
                // stored part object, which must already be non-null, and the expiry restarts: a
                // CacheTimeInMinutes of 30 gives now plus 30 minutes; this path alone does not
                // request persistence.
                localTransmissionConfigCache.OrchestrationConfig.ExpiryDateTime = DateTime.Now.AddMinutes(config.OrchestrationConfig.CacheTimeInMinutes);
                localTransmissionConfigCache.OrchestrationConfig.ShouldUseCache = config.OrchestrationConfig.ShouldUseCache;
                localTransmissionConfigCache.OrchestrationConfig.CacheTimeInMinutes = config.OrchestrationConfig.CacheTimeInMinutes;
                localTransmissionConfigCache.OrchestrationConfig.RuleKey = config.OrchestrationConfig.RuleKey;
                localTransmissionConfigCache.OrchestrationConfig.Enable = config.OrchestrationConfig.Enable;
                CachePolicy.Instance.AddOrchestrationConfigToMemoryCache(localTransmissionConfigCache.OrchestrationConfig);
            }
            else if (config.OrchestrationConfig != null && !config.OrchestrationConfig.ShouldUseCache)
            {
                pesistentStorageModification = true;
                // Otherwise the caller's object itself replaces the stored part, so the copy and
                // the caller share it, and persistence is requested.
                localTransmissionConfigCache.OrchestrationConfig = config.OrchestrationConfig;
                localTransmissionConfigCache.OrchestrationConfig.ExpiryDateTime = DateTime.Now.AddMinutes(config.OrchestrationConfig.CacheTimeInMinutes);
                CachePolicy.Instance.AddOrchestrationConfigToMemoryCache(config.OrchestrationConfig);
            }
            // The serialization part follows the same two-way rule as orchestration: cached values
            // are copied onto the stored object, uncached ones replace it and request persistence.
            if (config.SerializationConfig != null && config.SerializationConfig.ShouldUseCache && localTransmissionConfigCache != null)
            {
                localTransmissionConfigCache.SerializationConfig.ExpiryDateTime = DateTime.Now.AddMinutes(config.SerializationConfig.CacheTimeInMinutes);
                localTransmissionConfigCache.SerializationConfig.ShouldUseCache = config.SerializationConfig.ShouldUseCache;
                localTransmissionConfigCache.SerializationConfig.CacheTimeInMinutes = config.SerializationConfig.CacheTimeInMinutes;
                localTransmissionConfigCache.SerializationConfig.RuleKey = config.SerializationConfig.RuleKey;
                localTransmissionConfigCache.SerializationConfig.Enable = config.SerializationConfig.Enable;
                CachePolicy.Instance.AddSerializationConfigToMemoryCache(localTransmissionConfigCache.SerializationConfig);
            }
            else if (config.SerializationConfig != null && !config.SerializationConfig.ShouldUseCache)
            {
                pesistentStorageModification = true;
                if (localTransmissionConfigCache == null)
                {
                    localTransmissionConfigCache = new TransmissionConfigInfo();
                }
                localTransmissionConfigCache.SerializationConfig = config.SerializationConfig;
                localTransmissionConfigCache.SerializationConfig.ExpiryDateTime = DateTime.Now.AddMinutes(config.SerializationConfig.CacheTimeInMinutes);
                CachePolicy.Instance.AddSerializationConfigToMemoryCache(config.SerializationConfig);
            }
            // The endpoint part follows the same rule again, and it is also registered in memory
            // on both paths.
            if (config.EndpointConfiguration != null && config.EndpointConfiguration.ShouldUseCache && localTransmissionConfigCache != null)
            {
                localTransmissionConfigCache.EndpointConfiguration.ExpiryDateTime = DateTime.Now.AddMinutes(config.EndpointConfiguration.CacheTimeInMinutes);
                localTransmissionConfigCache.EndpointConfiguration.ShouldUseCache = config.EndpointConfiguration.ShouldUseCache;
                localTransmissionConfigCache.EndpointConfiguration.CacheTimeInMinutes = config.EndpointConfiguration.CacheTimeInMinutes;
                localTransmissionConfigCache.EndpointConfiguration.RuleKey = config.EndpointConfiguration.RuleKey;
                localTransmissionConfigCache.EndpointConfiguration.Enable = config.EndpointConfiguration.Enable;
                CachePolicy.Instance.AddEndpointConfigToMemoryCache(localTransmissionConfigCache.EndpointConfiguration);
            }
            else if (config.EndpointConfiguration != null && !config.EndpointConfiguration.ShouldUseCache)
            {
                pesistentStorageModification = true;
                if (localTransmissionConfigCache == null)
                {
                    localTransmissionConfigCache = new TransmissionConfigInfo();
                }
                localTransmissionConfigCache.EndpointConfiguration = config.EndpointConfiguration;
                localTransmissionConfigCache.EndpointConfiguration.ExpiryDateTime = DateTime.Now.AddMinutes(config.EndpointConfiguration.CacheTimeInMinutes);
                CachePolicy.Instance.AddEndpointConfigToMemoryCache(config.EndpointConfiguration);
            }
            // Writing needs both a registered OnCacheModification delegate and a change flagged
            // above; the whole copy, not just the changed part, is serialized under the fixed key.
            if (DataPersistentStorageSubscriber.OnCacheModification != null && pesistentStorageModification)
            {
                try
                {
                    SDKLogger.Debug($"Received new entry for TX cache with value : {config}.", LoggerComponentName.TXSDK);

                    string localTransmissionConfigCacheData = JsonConvert.SerializeObject(localTransmissionConfigCache);
                    DataPersistentStorageSubscriber.OnCacheModification(PersistentStorageKeyName, localTransmissionConfigCacheData);
                    SDKLogger.Info("TX local cache is upserted", LoggerComponentName.TXSDK);
                }
                catch (Exception e)
                {
                    // A failed write is logged and swallowed, so the in-memory copy and the return
                    // value are unaffected.
                    SDKLogger.Error("Failed to upsert TX cache.", e, LoggerComponentName.TXSDK);
                }
            }

            // Returns the shared instance itself, so callers see later updates made to it.
            return localTransmissionConfigCache;
        }
    }
}
