using System;


namespace Torritix.Obviria.Configuration.Selector
{
    /// <summary>
    /// Decides which of its storages serve each read and write; at least one storage is required,
    /// except by a selector that stores nothing.
    /// </summary>
    public abstract class ConfigSelector
    {
        public Storage.ConfigStorage[] ConfigStorageArray { get; }

        internal ConfigSelector(params Storage.ConfigStorage[] configStorageArray)
        {
            // A null array throws NullReferenceException here, not ArgumentException.
            if (configStorageArray.Length != 0)
            {
                ConfigStorageArray = configStorageArray;
            }
            else
            {
                throw new ArgumentException("At least one ConfigStorage must be specified");
            }
        }

        internal ConfigSelector()
        {
            ConfigStorageArray = Array.Empty<Storage.ConfigStorage>();
        }

        internal abstract ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue);
        internal abstract ConfigMetadata Get(string fullKey, Func<ConfigMetadata> getDefaultMetadata);

        internal abstract void Set<T>(string fullKey, ConfigValue<T> value);
        internal abstract void Set(string fullKey, ConfigMetadata metadata);

        internal abstract void Flush();
    }
}
