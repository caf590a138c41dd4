using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Serves a group of a plugin's settings by their names relative to the plugin's contract.
    /// </summary>
    public abstract class SettingsRequestHandler
    {
        public abstract IEnumerable<SettingsName> Names { get; }

        public bool Contains(SettingsName name) => Names.Contains(name);

        public abstract object GetValue(SettingsName name);

        public abstract SettingsChangeResult SetValue(SettingsName name, object value);

        public abstract SettingsBaseItemMetadata GetMetadata(SettingsName name);

        public abstract SettingsChangeResult SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata);

        /// <summary>
        /// Turns a value a client sent (often its text) into the type the setting holds.
        /// </summary>
        protected static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            return type.IsEnum ? Enum.Parse(type, value.ToString(), true) : TypeDescriptor.GetConverter(type).ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value.ToString());
        }
    }

    /// <summary>
    /// A setting whose value lives elsewhere (a device, a service): read and written through delegates.
    /// </summary>
    public class ProxySettingsItem
    {
        /// <summary>
        /// The setter answers with a contract Result: a FailResult becomes a failed change, any other success.
        /// </summary>
        public ProxySettingsItem(SettingsName name, SetProxyValueDelegate setValue, GetProxyValueDelegate getValue, SettingsMetadata meta)
        {
            Name = name;
            SetValue = setValue == null ? null : value => setValue(value) switch
            {
                SettingsChangeResult change => change,
                FailResult fail => SettingsChangeResult.Fail(fail.FailCode, fail.Reason),
                _ => SettingsChangeResult.Success(),
            };
            GetValue = getValue == null ? null : new Func<object>(getValue);
            Metadata = meta;
        }

        public ProxySettingsItem(SettingsName name, SimpleSetProxyValueDelegate setValue, GetProxyValueDelegate getValue, SettingsMetadata meta)
            : this(name, value => { setValue(value); return null; }, getValue, meta)
        {
        }

        public SettingsName Name { get; }

        public Func<object, SettingsChangeResult> SetValue { get; }

        public Func<object> GetValue { get; }

        public SettingsBaseItemMetadata Metadata { get; set; }
    }

    public class ProxySettingsHandler : SettingsRequestHandler
    {
        private readonly Dictionary<SettingsName, ProxySettingsItem> _Items;

        /// <param name="prefix">Group name the items are published under; null publishes them directly under the contract.</param>
        public ProxySettingsHandler(IEnumerable<ProxySettingsItem> items, string prefix = null)
        {
            _Items = (items ?? Enumerable.Empty<ProxySettingsItem>()).ToDictionary(item => SettingsName.Combine(new SettingsName(prefix), item.Name.Invariant));
        }

        public override IEnumerable<SettingsName> Names => _Items.Keys;

        public override object GetValue(SettingsName name) => _Items[name].GetValue?.Invoke();

        public override SettingsChangeResult SetValue(SettingsName name, object value) => _Items[name].SetValue(value);

        public override SettingsBaseItemMetadata GetMetadata(SettingsName name) => _Items[name].Metadata;

        public override SettingsChangeResult SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            _Items[name].Metadata = metadata;
            return SettingsChangeResult.Success();
        }
    }

    /// <summary>
    /// Publishes the static config items (ConfigItem) of <typeparamref name="T"/>, named after their property, under
    /// the class name unless <c>flat</c>. A change goes through the item's validator: its result (a
    /// SettingsChangeResult) is the answer.
    /// </summary>
    public class StaticSettingsHandler<T> : SettingsRequestHandler
    {
        private static readonly MethodInfo _Get = typeof(StaticSettingsHandler<T>).GetMethod(nameof(GetItemValue), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo _Set = typeof(StaticSettingsHandler<T>).GetMethod(nameof(SetItemValue), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly Dictionary<SettingsName, PropertyInfo> _Properties;

        /// <param name="allowConsent">The settings may be changed on the user's consent (kept in <see cref="AllowConsent"/>).</param>
        public StaticSettingsHandler(bool flat = false, bool allowConsent = false)
        {
            AllowConsent = allowConsent;
            _Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(ConfigItem<>))
                .ToDictionary(property => SettingsName.Combine(flat ? null : new SettingsName(typeof(T).Name), property.Name));
        }

        public override IEnumerable<SettingsName> Names => _Properties.Keys;

        public bool AllowConsent { get; }

        private object Item(SettingsName name, MethodInfo method, params object[] args)
        {
            PropertyInfo property = _Properties[name];
            return method.MakeGenericMethod(property.PropertyType.GetGenericArguments()[0]).Invoke(null, new[] { property.GetValue(null) }.Concat(args).ToArray());
        }

        public override object GetValue(SettingsName name) => Item(name, _Get);

        public override SettingsChangeResult SetValue(SettingsName name, object value) => ToChangeResult(Item(name, _Set, value));

        public override SettingsBaseItemMetadata GetMetadata(SettingsName name) => Item(name, _GetMetadata) as SettingsBaseItemMetadata;

        public override SettingsChangeResult SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata) => ToChangeResult(Item(name, _SetMetadata, metadata));

        private static readonly MethodInfo _GetMetadata = typeof(StaticSettingsHandler<T>).GetMethod(nameof(GetItemMetadata), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo _SetMetadata = typeof(StaticSettingsHandler<T>).GetMethod(nameof(SetItemMetadata), BindingFlags.NonPublic | BindingFlags.Static);

        private static object GetItemValue<TValue>(ConfigItem<TValue> item) => (TValue)item.GetValue();

        private static object SetItemValue<TValue>(ConfigItem<TValue> item, object value) => item.SetValue((TValue)ConvertValue(value, typeof(TValue)));

        private static object GetItemMetadata<TValue>(ConfigItem<TValue> item) => item.GetMetadata();

        private static object SetItemMetadata<TValue>(ConfigItem<TValue> item, SettingsBaseItemMetadata metadata) => item.SetMetadata(metadata);

        /// <summary>
        /// No validator result (null) is a success; a read-only item answers ReadOnly.
        /// </summary>
        private static SettingsChangeResult ToChangeResult(object result)
        {
            switch (result)
            {
                case SettingsChangeResult changeResult:
                    return changeResult;
                case null:
                    return SettingsChangeResult.Success();
                case ReadOnlyPropertyResult _:
                    return SettingsChangeResult.ReadOnly();
                default:
                    return SettingsChangeResult.Fail(FailCode.ValidationFailed, new DisplayableValue<string>(result.ToString()));
            }
        }
    }
}
