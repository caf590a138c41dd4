/*
 * Hands out one ApplicabilityCache per catalog type. Each is created on first request and then
 * kept in a static list for the life of the process, so every caller asking for the same type
 * shares the same cached result.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal static class ApplicabilityCachesManager
    {
        private static readonly List<ApplicabilityCache> _ApplicabilityCacheList = new List<ApplicabilityCache>();

        public static ApplicabilityCache GetCacheInstance(CacheCatalogType cacheCatalogType)
        {
            if (_ApplicabilityCacheList.Count > 0)
            {
                foreach (var applicabilityCache in _ApplicabilityCacheList)
                {
                    if (cacheCatalogType == applicabilityCache.GetCacheCatalogType())
                    {
                        return applicabilityCache;
                    }
                }

            }

            var cache = new ApplicabilityCache(cacheCatalogType);
            _ApplicabilityCacheList.Add(cache);
            return cache;
        }
    }
}
