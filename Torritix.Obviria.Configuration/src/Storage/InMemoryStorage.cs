/*
 * Keeps configuration values and metadata in two dictionaries keyed by full key, living only as
 * long as this object. Each dictionary is guarded by locking on itself, so a value operation and a
 * metadata operation never wait on each other. Nothing is persisted, so Flush has no work, and
 * CanStore accepts every type.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Torritix.Obviria.FrameworkCore.ObjectExtension;


namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class InMemoryStorage : ConfigStorage
    {
        private readonly Dictionary<string, object> _ValueMap = new Dictionary<string, object>();
        private readonly Dictionary<string, ConfigMetadata> _MetadataMap = new Dictionary<string, ConfigMetadata>();

        /// <summary>
        /// There is no backing medium to write, so flushing is a no-op.
        /// </summary>
        internal override void Flush()
        {
        }

        /// <summary>
        /// Returning true for every T means this storage never refuses a type.
        /// </summary>
        protected override bool CanStore<T>()
        {
            return true;
        }

        protected override bool DoTryGetValue<T>(string fullKey, [MaybeNullWhen(false)] out T value)
        {
            lock (_ValueMap)
            {
                return _ValueMap.TryGetValue(fullKey, out value);
            }
        }

        protected override void DoSetValue<T>(string fullKey, T value)
        {
            lock (_ValueMap)
            {
                // Indexer assignment replaces an existing entry for the same key instead of
                // throwing, as Add would.
                _ValueMap[fullKey] = value;
            }
        }

        protected override void DoRemoveValue(string fullKey)
        {
            lock (_ValueMap)
            {
                // Dictionary.Remove on a missing key just returns false, so removing twice is
                // harmless.
                _ValueMap.Remove(fullKey);
            }
        }

        protected override bool DoTryGetMetadata(string fullKey, out ConfigMetadata metadata)
        {
            lock (_MetadataMap)
            {
                return _MetadataMap.TryGetValue(fullKey, out metadata);
            }
        }

        protected override void DoSetMetadata(string fullKey, ConfigMetadata metadata)
        {
            lock (_MetadataMap)
            {
                // Overwrites any earlier metadata for the key, matching how values are set.
                _MetadataMap[fullKey] = metadata;
            }
        }

        protected override void DoRemoveMetadata(string fullKey)
        {
            lock (_MetadataMap)
            {
                _MetadataMap.Remove(fullKey);
            }
        }
    }
}
