/*
 * Provides the base for configuration stores. Callers use the internal get and set members, which
 * pass straight to the abstract Do* hooks that each derived store implements; Flush is also left
 * to the derived store. Values and metadata for one full key go through separate hook pairs.
 * Setting a value first asks CanStore whether the type is supported, then either writes the value
 * or removes it, depending on whether the value reports itself as the default. Setting metadata to
 * null removes it instead of writing it.
 */
using System;

namespace Torritix.Obviria.Configuration.Storage
{
    public abstract class ConfigStorage
    {
        #region Internal Abstract Methods

        internal abstract void Flush();

        #endregion

        #region Protected Abstract Methods

        protected abstract Boolean CanStore<T>();
        protected abstract Boolean DoTryGetValue<T>(String fullKey, out T value);
        protected abstract void DoSetValue<T>(String fullKey, T value);
        protected abstract void DoRemoveValue(String fullKey);
        protected abstract Boolean DoTryGetMetadata(String fullKey, out ConfigMetadata metadata);
        protected abstract void DoSetMetadata(String fullKey, ConfigMetadata metadata);
        protected abstract void DoRemoveMetadata(String fullKey);

        #endregion

        #region Constructors

        /// <summary>
        /// Because this constructor is internal, only types in this assembly (or its friend
        /// assemblies) can derive from the class.
        /// </summary>
        internal ConfigStorage()
        {
        }

        #endregion

        #region Internal Methods - Dirty Mechanism Support - No Built-in Protection for Performance Consideration

        internal Boolean TryGetValue<T>(String fullKey, out T value)
        {
            // The generic caller must ensure that arguments are valid
            return DoTryGetValue(fullKey, out value);
        }

        internal void SetValue<T>(String fullKey, ConfigValue<T> value)
        {
            // The generic caller must ensure that arguments are valid
            if (CanStore<T>())
            {
                // IsDefault is nullable, and null counts as not default, so the value is written;
                // a default value is removed, so the store keeps only non-default values.
                if (!((IConfigValue)value).IsDefault.GetValueOrDefault())
                {
                    DoSetValue(fullKey, (T)value);
                }
                else
                {
                    DoRemoveValue(fullKey);
                }
            }
            else
            {
                // An unsupported type throws before anything is written or removed.
                throw new ArgumentException($"Unable to store '{typeof(T).FullName}' type in the '{GetType().Name}'");
            }
        }

        internal Boolean TryGetMetadata(String fullKey, out ConfigMetadata metadata)
        {
            // The generic caller must ensure that arguments are valid
            return DoTryGetMetadata(fullKey, out metadata);
        }

        internal void SetMetadata(String fullKey, ConfigMetadata metadata)
        {
            // The generic caller must ensure that arguments are valid
            if (metadata != null)
            {
                DoSetMetadata(fullKey, metadata);
            }
            else
            {
                DoRemoveMetadata(fullKey);
            }
        }

        #endregion
    }
}
