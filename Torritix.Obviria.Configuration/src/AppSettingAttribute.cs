using System.Reflection;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Marks a static ConfigValue auto-property of a Config class: the property starts as its stored value, or
    /// <see cref="Default"/> when none is stored (read when the class is configured or its handler is first made),
    /// and ConfigManager.Flush stores its current value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AppSettingAttribute : Attribute
    {
        private static readonly MethodInfo _Get = typeof(AppSettingAttribute).GetMethod(nameof(Get), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo _Set = typeof(AppSettingAttribute).GetMethod(nameof(Set), BindingFlags.NonPublic | BindingFlags.Static);

        public object Default { get; set; }

        internal static void Load(Type containerType, ConfigHandler handler) => ForEach(containerType, handler, _Get);

        internal static void Save(Type containerType, ConfigHandler handler) => ForEach(containerType, handler, _Set);

        private static void ForEach(Type containerType, ConfigHandler handler, MethodInfo method)
        {
            foreach (PropertyInfo property in containerType.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                AppSettingAttribute appSetting = property.GetCustomAttribute<AppSettingAttribute>();
                if (appSetting != null && property.SetMethod != null && property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(ConfigValue<>))
                {
                    method.MakeGenericMethod(property.PropertyType.GenericTypeArguments[0]).Invoke(null, new object[] { handler, property, appSetting.Default });
                }
            }
        }

        /// <summary>
        /// A property already given a value (other than its type's default) keeps it.
        /// </summary>
        private static void Get<T>(ConfigHandler handler, PropertyInfo property, object defaultValue)
        {
            if (EqualityComparer<T>.Default.Equals(((ConfigValue<T>)property.GetValue(null)).Value, default(T)))
            {
                property.SetValue(null, handler.Get(defaultValue == null ? default(T) : (T)defaultValue, property.Name));
            }
        }

        private static void Set<T>(ConfigHandler handler, PropertyInfo property, object defaultValue)
        {
            handler.Set((ConfigValue<T>)property.GetValue(null), property.Name);
        }
    }
}
