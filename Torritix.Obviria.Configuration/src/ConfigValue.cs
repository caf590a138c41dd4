/*
 * Immutable wrapper pairing a value with a three-state default flag: true for the shared Default,
 * false when set explicitly through the internal constructor, and null when made by implicit
 * conversion from T or by default(ConfigValue<T>).
 */
using System.Diagnostics;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Shows Custom unless the flag is exactly true, so a null flag counts as custom.
    /// </summary>
    [DebuggerDisplay("{_Value}:({(_IsDefault != true) ? ValueGist.Custom : ValueGist.Default})")]
    public struct ConfigValue<T> : IConfigValue
    {
        public static readonly ConfigValue<T> Default = new(default(T), true);

        private readonly T _Value;
        private readonly bool? _IsDefault;

        #region IConfigValue implementation

        object? IConfigValue.Value
        {
            get { return _Value; }
        }

        bool? IConfigValue.IsDefault
        {
            get { return _IsDefault; }
        }

        #endregion

        #region Helper methods

        public T Value => _Value;

        internal ConfigValue(T value, bool? isDefault)
        {
            _Value = value;
            _IsDefault = isDefault;
        }

        public override int GetHashCode()
        {
            return _Value?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Equality and hash look at the value only, so Default of int equals a ConfigValue
        /// implicitly converted from 0.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is ConfigValue<T>)
            {
                ConfigValue<T> other = (ConfigValue<T>) obj;
                return object.Equals(_Value, other._Value);
            }

            return false;
        }

        public override string ToString()
        {
            // A null value prints the type name, for example System.String for a null string.
            return _Value?.ToString() ?? typeof(T).ToString();
        }

        public static implicit operator T(ConfigValue<T> configValue)
        {
            return configValue._Value;
        }

        public static implicit operator ConfigValue<T>(T value)
        {
            return new ConfigValue<T>(value, null);
        }

        #endregion
    }
}
