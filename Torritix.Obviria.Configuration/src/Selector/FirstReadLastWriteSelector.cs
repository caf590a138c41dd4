/*
 * Chooses storages by their order in the array. Reads try each storage from first to last and
 * return the first hit. If every storage misses, they fall back to the supplied default. Writes
 * and flushes go only to the last storage. The base constructor rejects an empty array, so the
 * last index always exists here.
 */
using System;


namespace Torritix.Obviria.Configuration.Selector
{
    public sealed class FirstReadLastWriteSelector : ConfigSelector
    {
        public FirstReadLastWriteSelector(params Storage.ConfigStorage[] configStorageArray)
            : base(configStorageArray)
        {
        }

        delegate T GetDefault<out T>();
        delegate TResult Translate<in TSource, out TResult>(TSource source);
        delegate bool TryGet<T>(string fullKey, out T result);

        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            foreach (Storage.ConfigStorage cfgStorage in ConfigStorageArray)
            {
                // The stored value is wrapped with a false flag; only the fallback below passes
                // true, which marks the value as a default.
                if (cfgStorage.TryGetValue<T>(fullKey, out T value))
                {
                    return new ConfigValue<T>(value, false);
                }
            }

            // getDefaultValue runs only after every storage has missed.
            return new ConfigValue<T>(getDefaultValue(), true);
        }

        internal override ConfigMetadata Get(string fullKey, Func<ConfigMetadata> getDefaultMetadata)
        {
            foreach (Storage.ConfigStorage cfgStorage in ConfigStorageArray)
            {
                if (cfgStorage.TryGetMetadata(fullKey, out ConfigMetadata metadata))
                {
                    return metadata;
                }
            }

            return getDefaultMetadata();
        }

        internal override void Set<T>(string fullKey, ConfigValue<T> value)
        {
            // Example: with storages [A, B], a key found in A is read from A, but a write lands in
            // B, so A's copy keeps shadowing the new value on later reads.
            ConfigStorageArray[ConfigStorageArray.Length - 1].SetValue<T>(fullKey, value);
        }

        internal override void Set(string fullKey, ConfigMetadata metadata)
        {
            ConfigStorageArray[ConfigStorageArray.Length - 1].SetMetadata(fullKey, metadata);
        }

        internal override void Flush()
        {
            // Only the last storage receives writes, so it is the only one flushed.
            ConfigStorageArray[ConfigStorageArray.Length - 1].Flush();
        }
    }
}
