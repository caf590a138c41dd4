using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Wraps a single setting with default factories and validators, routing reads and writes
    /// through the owning handler under the given property name.
    /// </summary>
    public sealed class ConfigItem<TValue> : IConfigItem
    {
        private readonly ConfigHandler _ConfigHandler;
        private readonly Func<TValue> _GetDefaultValue;
        private readonly Func<ConfigMetadata> _GetDefaultMetadata;
        private readonly ConfigValidator<ConfigValue<TValue>> _ValidateValue;
        private readonly ConfigValidator<ConfigMetadata> _ValidateMetadata;
        private readonly string _PropertyName;

        /// <summary>
        /// Create a <see cref="ConfigItem{TValue}"/> object using specified parameters.
        /// </summary>
        public ConfigItem(ConfigHandler configHandler, Func<TValue> getDefaultValue, Func<ConfigMetadata> getDefaultMetadata, ConfigValidator<ConfigValue<TValue>> validateValue, ConfigValidator<ConfigMetadata> validateMetadata, string propertyName)
        {
            _ConfigHandler = configHandler;
            _GetDefaultValue = getDefaultValue;
            _GetDefaultMetadata = getDefaultMetadata;
            // A missing validator becomes a default instance so Set can always call Validate.
            _ValidateValue = validateValue ?? new ConfigValidator<ConfigValue<TValue>>();
            _ValidateMetadata = validateMetadata ?? new ConfigValidator<ConfigMetadata>();
            _PropertyName = propertyName;
        }
        /// <summary>
        /// Create a <see cref="ConfigItem{TValue}"/> object using specified parameters.
        /// <para>This version of <see cref="ConfigItem{TValue}"/> constructor takes a default value object instead of a function that returns a default value object.</para>
        /// </summary>
        public ConfigItem(ConfigHandler configHandler, TValue defaultValue, ConfigMetadata defaultMetadata, ConfigValidator<ConfigValue<TValue>> validateValue, ConfigValidator<ConfigMetadata> validateMetadata, string propertyName) : this(configHandler, () => defaultValue, () => defaultMetadata, validateValue, validateMetadata, propertyName) { }

        /// <summary>
        /// Gets/sets the value of the <see cref="ConfigItem{TValue}"/>.
        /// </summary>
        public ConfigValue<TValue> Value
        {
            get => _ConfigHandler.Get(_GetDefaultValue, _PropertyName);
            // The property setter throws on a failed validation, while SetValue and SetMetadata
            // return the result and leave the stored value unchanged.
            set => Set(_ValidateValue, _ConfigHandler.Set, value, throwIfNotValid: true);
        }
        /// <summary>
        /// Gets/sets the metadata of the <see cref="ConfigItem{TValue}"/>.
        /// </summary>
        public ConfigMetadata Metadata
        {
            get => _ConfigHandler.Get(_GetDefaultMetadata, _PropertyName);
            set => Set(_ValidateMetadata, _ConfigHandler.Set, value, throwIfNotValid: true);
        }

        IConfigValue IConfigItem.Value
        {
            get => Value;
            // The cast throws InvalidCastException when a ConfigValue of another value type is
            // passed.
            set => Value = (ConfigValue<TValue>)value;
        }
        ConfigMetadata IConfigItem.Metadata
        {
            get => Metadata;
            set => Metadata = value;
        }

        /// <summary>
        /// Gets the value of the <see cref="ConfigItem{TValue}"/> object.
        /// <para>If the value is null, the default value will be set on the fly.</para>
        /// </summary>
        public ConfigValue<TValue> GetValue()
        {
            return _ConfigHandler.Get(_GetDefaultValue, _PropertyName);
        }
        /// <summary>
        /// Sets the value of the <see cref="ConfigItem{TValue}"/> object.
        /// </summary>
        public object SetValue(ConfigValue<TValue> value)
        {
            return Set(_ValidateValue, _ConfigHandler.Set, value, throwIfNotValid: false);
        }

        /// <summary>
        /// Gets the metadata of the <see cref="ConfigItem{TValue}"/> object.
        /// <para>If the value is null, the default metadata will be set on the fly.</para>
        /// </summary>
        public ConfigMetadata GetMetadata()
        {
            return _ConfigHandler.Get(_GetDefaultMetadata, _PropertyName);
        }
        /// <summary>
        /// Sets the metadata of the <see cref="ConfigItem{TValue}"/> object to the provided value.
        /// </summary>
        public object SetMetadata(ConfigMetadata metadata)
        {
            return Set(_ValidateMetadata, _ConfigHandler.Set, metadata, throwIfNotValid: false);
        }

        IConfigValue IConfigItem.GetValue()
        {
            return GetValue();
        }
        object IConfigItem.SetValue(IConfigValue value)
        {
            return SetValue((ConfigValue<TValue>)value);
        }
        ConfigMetadata IConfigItem.GetMetadata()
        {
            return GetMetadata();
        }
        object IConfigItem.SetMetadata(ConfigMetadata metadata)
        {
            return SetMetadata(metadata);
        }

        /// <summary>
        /// Stores only when the validator reports success; the validation result is returned either
        /// way so callers can inspect why a write was refused.
        /// </summary>
        private object Set<T>(ConfigValidator<T> validate, Action<T, string> set, T value, bool throwIfNotValid)
        {
            var result = validate.Validate(value);

            if (validate.IsSuccess(result))
            {
                set(value, _PropertyName);
            }
            else if (throwIfNotValid)
            {
                // A read-only result raises ReadOnlyPropertyException; any other failure raises
                // ValidationException carrying the result.
                var objectType = value is ConfigMetadata ? "metadata" : "value"; var exception = result is ReadOnlyPropertyResult ? (Exception)new ReadOnlyPropertyException($"Property \"{_PropertyName}\" {objectType} is read-only") : new ValidationException(result, $"Property \"{_PropertyName}\" {objectType} cannot be changed because of failed validation");

                throw exception;
            }

            return result;
        }
    }
}
