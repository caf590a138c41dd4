using System;
using System.Collections.Concurrent;
using CpsIfaces = Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities
{
    /// <summary>
    /// Helpers around caching objects. This is mainly used by sensors.
    /// </summary>
    public static class CpsCache
    {
        /// <summary>
        /// A simple cache for storing a <see cref="CpsIfaces.IFan"/>. The key is a combination of the
        /// Fan's unique Name, its Data and its State
        /// </summary>
        private static readonly ConcurrentDictionary<(string name, int data, CpsIfaces.FanState? state), object> _cacheMapFan = new();
        /// <summary>
        /// Fan entries never expire and are removed only by Clear. A null result is not stored, so
        /// the factory runs again on the next call.
        /// </summary>
        internal static T? CacheGetOrAdd<T>(this CpsIfaces.IFan? f, (string name, int data, CpsIfaces.FanState? state) key, Func<(string name, int data, CpsIfaces.FanState? state), object?> valueFactory)
        {
            // The check and the add are not atomic, so concurrent callers can both run the
            // factory. The first value added wins, and a later caller may return a different
            // object from the one stored.
            if (_cacheMapFan.TryGetValue((key.name, key.data, key.state), out object? fromCacheFan))
            {
                return (T?)fromCacheFan;
            }

            var newValue = (T?)valueFactory((key.name, key.data, key.state));

            if (newValue != null)
            {
                _ = _cacheMapFan.TryAdd((key.name, key.data, key.state), newValue);
            }
            return newValue;
        }

        /// <summary>
        /// Interval to fetch battery data after the data is expired
        /// </summary>
        public const int BatteryDataExpiryInterval = 1000; // 1Sec
        /// <summary>
        /// One timestamp is shared by every battery key. A fetch for any key therefore makes every
        /// cached battery entry fresh again.
        /// </summary>
        private static int _lastBatteryDataRetrievalTick = 0;
        private static readonly ConcurrentDictionary<(string name, uint n), object> _cacheMapBattery = new();
        internal static T? CacheGetOrUpdate<T>(this CpsIfaces.IBattery? b, (string name, uint n) key, Func<(string name, uint n), object?> valueFactory, int expiryInterval = BatteryDataExpiryInterval)
        {
            if (!IsCacheExpired(expiryInterval) && _cacheMapBattery.TryGetValue((key.name, key.n), out object? fromCacheBattery))
            {
                return (T?)fromCacheBattery;
            }

            var newValue = (T?)valueFactory((key.name, key.n));

            if (newValue != null)
            {
                CacheUpdate(b, (key.name, key.n), newValue);
            }

            // The timestamp is refreshed even when the factory returned null.
            _lastBatteryDataRetrievalTick = Environment.TickCount;
            return newValue;
        }

        private static bool IsCacheExpired(int expiryInterval)
        {
            // The subtraction in int still gives the right elapsed time when Environment.TickCount
            // wraps around, provided the gap is under about 24.8 days.
            return (Environment.TickCount - _lastBatteryDataRetrievalTick) >= expiryInterval;
        }
        internal static void CacheUpdate(this CpsIfaces.IBattery? b, (string name, uint n) key, object value)
        {
            // The last write wins. The receiver is not used, so the extension form only picks the
            // battery cache.
            _ = _cacheMapBattery.AddOrUpdate((key.name, key.n), value, (k, v) => value);
        }

        /// <summary>
        /// Clear the cache dictionary
        /// </summary>
        public static void Clear(Type ProviderType)
        {
            // A type that implements both interfaces clears only the fan cache.
            if (typeof(CpsIfaces.IFan).IsAssignableFrom(ProviderType))
            {
                _cacheMapFan.Clear();
            }
            else if (typeof(CpsIfaces.IBattery).IsAssignableFrom(ProviderType))
            {
                _cacheMapBattery.Clear();
            }
        }

        /// <summary>
        /// Clear the entire cache dictionary
        /// </summary>
        public static void Clear()
        {
            _cacheMapFan.Clear();
            _cacheMapBattery.Clear();
        }
    }
}
