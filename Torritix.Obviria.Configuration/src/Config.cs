/*
 * Gives each configuration class TConfig static accessors backed by one ConfigHandler per closed
 * generic type. The static constructor asks ConfigManager for that handler, using typeof(TConfig)
 * and the name override of a fresh TConfig, then passes the handler to AppSettingAttribute.Load.
 * Properties of derived classes call the protected Get and Set helpers, while the public static
 * members reach properties by path. ResetHandler and UpdateHandler replace the shared handler.
 */
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.Configuration
{
    public class Config<TConfig> : IConfig where TConfig : IConfig, new()
    {
        /// <summary>
        /// Static in a generic class, so Config&lt;A&gt; and Config&lt;B&gt; each hold their own
        /// handler.
        /// </summary>
        private static ConfigHandler _ConfigHandler;
        /// <summary>
        /// Returns null, so a TConfig that keeps this implementation passes null as its name
        /// override to ConfigManager.
        /// </summary>
        string IConfig.NameOverride
        {
            get => null;
        }

        /// <summary>
        /// Runs once per closed type, before the first static member is used; creating a TConfig
        /// here relies on the new() constraint.
        /// </summary>
        static Config()
        {
            _ConfigHandler = ConfigManager.InternalGetHandler(typeof(TConfig), new TConfig().NameOverride);
            AppSettingAttribute.Load(typeof(TConfig), _ConfigHandler);
        }
        /// <summary>
        /// The path-based members resolve the path through the handler's nested sections and
        /// properties; Exists reports a failed lookup as false, and the others throw.
        /// </summary>
        public static bool Exists(Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.Dot> path) => _ConfigHandler.Exists(path);
        public static object GetValue(Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.Dot> path) => _ConfigHandler.GetValue(path);
        public static object SetValue(Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.Dot> path, object value) => _ConfigHandler.SetValue(path, value);
        public static ConfigMetadata GetMetadata(Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.Dot> path) => _ConfigHandler.GetMetadata(path);
        public static object SetMetadata(Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.Dot> path, ConfigMetadata metadata) => _ConfigHandler.SetMetadata(path, metadata);

        /// <summary>
        /// Called from a property getter with no name given, propertyName becomes that property's
        /// name, so a getter named Theme reads the key ending in Theme.
        /// </summary>
        protected static ConfigValue<TValue> Get<TValue>(TValue defaultValue, [CallerMemberName] string propertyName = null) => _ConfigHandler.Get(defaultValue, propertyName);
        protected static ConfigValue<TValue> Get<TValue>(Func<TValue> getDefaultValue, [CallerMemberName] string propertyName = null) => _ConfigHandler.Get(getDefaultValue, propertyName);
        protected static void Set<TValue>(ConfigValue<TValue> value, [CallerMemberName] string propertyName = null) => _ConfigHandler.Set(value, propertyName);

        /// <summary>
        /// Each call builds a new ConfigItem bound to the handler current at that moment, and the
        /// item reads and writes through that handler on every access.
        /// </summary>
        protected static ConfigItem<TValue> Get<TValue>(TValue defaultValue, ConfigMetadata defaultMetadata, Func<ConfigValue<TValue>, object> validateValue, Func<ConfigMetadata, object> validateMetadata = null, [CallerMemberName] string propertyName = null) => new ConfigItem<TValue>(_ConfigHandler, defaultValue, defaultMetadata, new ConfigValidator<ConfigValue<TValue>>(validateValue), new ConfigValidator<ConfigMetadata>(validateMetadata), propertyName);
        protected static ConfigItem<TValue> Get<TValue>(Func<TValue> getDefaultValue, Func<ConfigMetadata> getDefaultMetadata, Func<ConfigValue<TValue>, object> validateValue, Func<ConfigMetadata, object> validateMetadata = null, [CallerMemberName] string propertyName = null) => new ConfigItem<TValue>(_ConfigHandler, getDefaultValue, getDefaultMetadata, new ConfigValidator<ConfigValue<TValue>>(validateValue), new ConfigValidator<ConfigMetadata>(validateMetadata), propertyName);
        
        protected static ConfigItem<TValue> Get<TValue>(TValue defaultValue, ConfigMetadata defaultMetadata, ConfigValidator<ConfigValue<TValue>> validateValue = null, ConfigValidator<ConfigMetadata> validateMetadata = null, [CallerMemberName] string propertyName = null) => new ConfigItem<TValue>(_ConfigHandler, defaultValue, defaultMetadata, validateValue, validateMetadata, propertyName);
        protected static ConfigItem<TValue> Get<TValue>(Func<TValue> getDefaultValue, Func<ConfigMetadata> getDefaultMetadata, ConfigValidator<ConfigValue<TValue>> validateValue = null, ConfigValidator<ConfigMetadata> validateMetadata = null, [CallerMemberName] string propertyName = null) => new ConfigItem<TValue>(_ConfigHandler, getDefaultValue, getDefaultMetadata, validateValue, validateMetadata, propertyName);
        
        /// <summary>
        /// Leaves the static members without a handler, so UpdateHandler must run before any of
        /// them is called again.
        /// </summary>
        protected internal static void ResetHandler()
        {
            _ConfigHandler = null;
        }
        /// <summary>
        /// Fetches the handler the same way the static constructor does; ConfigItem objects made
        /// earlier keep the handler they were given.
        /// </summary>
        protected internal static void UpdateHandler()
        {
            _ConfigHandler = ConfigManager.InternalGetHandler(typeof(TConfig), new TConfig().NameOverride);
        }
        
    }
}
