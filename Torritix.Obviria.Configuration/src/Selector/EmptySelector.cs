/*
 * A selector that stores nothing: its base constructor leaves an empty storage array, reads return
 * the supplied defaults and writes and flushes do nothing.
 */
using System;


namespace Torritix.Obviria.Configuration.Selector
{
    /// <summary>
    /// Stores nothing: reads always return the defaults and writes are dropped.
    /// </summary>
    public sealed class EmptySelector : ConfigSelector
    {
        public EmptySelector()
            : base()
        {
        }

        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            // The factory runs on every read, since nothing is cached.
            return getDefaultValue();
        }

        internal override ConfigMetadata Get(string fullKey, Func<ConfigMetadata> getDefaultMetadata)
        {
            return getDefaultMetadata();
        }

        /// <summary>
        /// Dropped writes mean a later Get still returns the default.
        /// </summary>
        internal override void Set<T>(string fullKey, ConfigValue<T> value)
        {
        }

        internal override void Set(string fullKey, ConfigMetadata metadata)
        {
        }

        internal override void Flush()
        {
        }
    }
}
