/*
 * Keeps one in-memory applicability result per catalog type and decides when that result may be
 * reused. SetData validates the result, stores it with the configuration it was computed under and
 * starts an expiry window. IsEmptyExpiredOrDirty then compares the caller's current configuration,
 * catalog source, catalog hash and delay setting with the stored ones and reports whether the
 * result must be recomputed. ResetExpirationTime moves the window forward after a read, and
 * ClearCache drops the result. The stored config and data are set and cleared together, so the
 * stored config is present whenever data is.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.Models;
using System;
using System.Linq;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class ApplicabilityCache
    {
        /// <summary>
        /// Fixed at construction; decides which list SetData requires to be non-null and which
        /// catalog types can hold data at all.
        /// </summary>
        private readonly CacheCatalogType _CacheCatalogType;
        /// <summary>
        /// UTC instant after which the stored result counts as expired; only read while data is
        /// present, and ClearCache leaves it unchanged.
        /// </summary>
        private DateTime _ExpirationTime;
        /// <summary>
        /// Configuration the stored data was computed under, compared with the caller's config by
        /// IsConfigDirty.
        /// </summary>
        private ApplicabilityCacheConfig _ApplicabilityCacheConfig;
        private ApplicabilityCacheData _CachedApplicabilityCacheData;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplicabilityCache));

        public bool IsEmpty => _CachedApplicabilityCacheData == null || _CachedApplicabilityCacheData == null;

        public ApplicabilityCache(CacheCatalogType cacheCatalogType)
        {
            _CacheCatalogType = cacheCatalogType;
        }

        /// <summary> Expiration time shall be reset after reading cache </summary>
        public void ResetExpirationTime()
        {
            // Only a live entry gets a new expiry; on an empty cache the old value stays as it is.
            if (!IsEmpty)
            {
                _ExpirationTime = DateTime.UtcNow.AddSeconds(GetTimeoutPeriod());
                _Logger.Debug($"Cache will expire at {_ExpirationTime}");
            }
        }

        /// <summary>
        /// Returns true if no cached results available or if the results
        /// exist but are expired or dirty.
        /// </summary>
        public bool IsEmptyExpiredOrDirty(ApplicabilityCacheConfig applicabilityCacheConfig, CatalogInfo catalogInfo = null, string delayDays = null)
        {
            if (applicabilityCacheConfig == null)
            {
                throw new ArgumentNullException(nameof(applicabilityCacheConfig));
            }

            // Demo mode forces a recompute on every check, before the stored data is even looked
            // at.
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Skipping cached results in demo mode");
                //to avoid caching results in demo mode
                return true;
            }

            if (IsEmpty)
            {
                _Logger.Debug("The cache is empty.");
                return true;
            }

            _Logger.Debug("Checking the cache validity.");
            // Every check below runs even after an earlier one has failed, so each reason for
            // invalidation is logged, not just the first.
            var cacheNeedsToBeUpdated = false;
            if (_ExpirationTime <= DateTime.UtcNow)
            {
                _Logger.Debug($"The cache expired at {_ExpirationTime.ToLocalTime()}.");
                cacheNeedsToBeUpdated = true;
            }
            // A comparison is skipped when either side lacks the value, so data stored without a
            // catalog source is never invalidated by a change of source.
            if (catalogInfo != null && _CachedApplicabilityCacheData?.CatalogSource != null)
            {
                if (!catalogInfo.SourceCatalogPath.Equals(_CachedApplicabilityCacheData.CatalogSource))
                {
                    _Logger.Debug("The catalog source has changed.");
                    cacheNeedsToBeUpdated = true;
                }
            }
            else
            {
                _Logger.Debug("Skipping catalog source check.");
            }

            if (catalogInfo != null && _CachedApplicabilityCacheData?.CatalogHash != null)
            {
                // Compared byte by byte; arrays of different length count as different.
                if (!catalogInfo.CatalogFileHash.SequenceEqual(_CachedApplicabilityCacheData.CatalogHash))
                {
                    _Logger.Debug("The catalog content has changed.");
                    cacheNeedsToBeUpdated = true;
                }
            }
            else
            {
                _Logger.Debug("Skipping catalog content check.");
            }

            // Compared as strings, so "7" and "07" count as different settings.
            if (delayDays != null && _CachedApplicabilityCacheData?.DelayDays != null)
            {
                if (!delayDays.Equals(_CachedApplicabilityCacheData.DelayDays))
                {
                    _Logger.Debug("The setting delay days has changed.");
                    cacheNeedsToBeUpdated = true;
                }
            }
            else
            {
                _Logger.Debug("Skipping delay days check.");
            }

            // The stored config is non-null here because the IsEmpty check has already returned
            // unless SetData ran, and SetData stores config and data together.
            if (IsConfigDirty(applicabilityCacheConfig, _ApplicabilityCacheConfig))
            {
                _Logger.Debug("The cache configuration has changed");
                cacheNeedsToBeUpdated = true;
            }

            if (!cacheNeedsToBeUpdated)
            {
                _Logger.Info("The cache is still valid");
            }

            return cacheNeedsToBeUpdated;
        }

        public CacheCatalogType GetCacheCatalogType()
        {
            return _CacheCatalogType;
        }

        public ApplicabilityCacheData GetData()
        {
            return _CachedApplicabilityCacheData;
        }

        public void SetData(ApplicabilityCacheConfig applicabilityCacheConfig, ApplicabilityCacheData applicabilityCacheData)
        {
            if (applicabilityCacheConfig == null)
            {
                throw new ArgumentNullException(nameof(applicabilityCacheConfig));
            }

            if (applicabilityCacheData == null)
            {
                throw new ArgumentNullException(nameof(applicabilityCacheData));
            }

            // Validation runs before any field is assigned, so a rejected call leaves the previous
            // entry in place.
            ValidateApplicabilityCacheDataObject(applicabilityCacheData);

            _ApplicabilityCacheConfig = applicabilityCacheConfig;
            _CachedApplicabilityCacheData = applicabilityCacheData;
            // Each store starts a fresh window: with a 900-second timeout, data stored at time t
            // expires at t + 900 s.
            _ExpirationTime = DateTime.UtcNow.AddSeconds(GetTimeoutPeriod());
            _Logger.Debug($"Cache will expire at {_ExpirationTime.ToLocalTime()}");
        }

        public void ClearCache()
        {
            // Config and data are cleared together, which keeps the pairing that IsConfigDirty
            // depends on.
            _ApplicabilityCacheConfig = null;
            _CachedApplicabilityCacheData = null;
        }

        /// <summary>
        /// Reads the timeout from the service settings on every call, so a changed setting applies
        /// at the next store or reset. Fractional seconds are truncated, so 90.7 s becomes 90. A
        /// zero timeout makes the entry expire at once, because the expiry check uses &lt;=.
        /// </summary>
        private int GetTimeoutPeriod()
        {
            TimeSpan timeoutPeriod = ServiceCfg.Applicability.CacheTimeoutPeriod;
            if (timeoutPeriod.TotalSeconds < 0)
            {
                throw new ArgumentException($"The value (which is '{timeoutPeriod}') of the timeout period in the registry is invalid. Value cannot be negative.");
            }
            return (int)timeoutPeriod.TotalSeconds;
        }

        private void ValidateApplicabilityCacheDataObject(
            ApplicabilityCacheData applicabilityCacheData)
        {
            // Only Pdk and Isv caches can hold data; any other catalog type makes SetData throw
            // NotImplementedException.
            switch (_CacheCatalogType)
            {
                case CacheCatalogType.Pdk:
                    if (applicabilityCacheData.TorritixUpdatePackageInfoList == null)
                    {
                        throw new ArgumentNullException($"'{nameof(applicabilityCacheData.TorritixUpdatePackageInfoList)}' member cannot be null " +
                                $"when the catalog type of the cache is {_CacheCatalogType}");
                    }
                    break;
                case CacheCatalogType.Isv:
                    if (applicabilityCacheData.IsvDevicesList == null)
                    {
                        throw new ArgumentNullException($"'{nameof(applicabilityCacheData.IsvDevicesList)}' member cannot be null " +
                                $"when the catalog type of the cache is {_CacheCatalogType}");
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Dirtiness depends only on the LegacyDcuConfig part of the configuration.
        /// </summary>
        private bool IsConfigDirty(ApplicabilityCacheConfig applicabilityCacheConfig, ApplicabilityCacheConfig cachedApplicabilityCacheConfig)
        {

            if (IsLegacyDcuConfigDirty(applicabilityCacheConfig.LegacyDcuConfig, cachedApplicabilityCacheConfig.LegacyDcuConfig))
            {
                return true;
            }

            return false;
        }

        private static bool IsLegacyDcuConfigDirty(LegacyDcuConfig legacyDcuConfig, LegacyDcuConfig cachedLegacyDcuConfig)
        {
            // Two nulls count as equal and not dirty, while exactly one null counts as dirty.
            if (legacyDcuConfig == null || cachedLegacyDcuConfig == null)
            {
                return !(legacyDcuConfig == null && cachedLegacyDcuConfig == null);
            }

            // Only these four fields are compared, so other LegacyDcuConfig fields such as paths
            // or results may differ without invalidating the cache.
            if (legacyDcuConfig.CatalogType != cachedLegacyDcuConfig.CatalogType)
            {
                return true;
            }

            if (legacyDcuConfig.InstallDelayInDays != cachedLegacyDcuConfig.InstallDelayInDays)
            {
                return true;
            }

            if (legacyDcuConfig.PrecedenceFlags != cachedLegacyDcuConfig.PrecedenceFlags)
            {
                return true;
            }

            if (legacyDcuConfig.SingleUpdateId != cachedLegacyDcuConfig.SingleUpdateId)
            {
                return true;
            }

            return false;
        }

        private bool AreListSequencesEqual(string[] list1, string[] list2)
        {
            // Two null arrays are equal; a null and a non-null array are not.
            if (list1 == null || list2 == null)
            {
                return list1 == null && list2 == null;
            }

            return list1.SequenceEqual(list2);
        }

    }
}
