using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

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
        public ProxySettingsItem(SettingsName name, Func<object, SettingsChangeResult> setValue, Func<object> getValue, SettingsMetadata metadata)
        {
            Name = name;
            SetValue = setValue;
            GetValue = getValue;
            Metadata = metadata;
        }

        /// <summary>
        /// A setter that answers with a contract Result: a FailResult becomes a failed change, any other success.
        /// </summary>
        public ProxySettingsItem(SettingsName name, Func<object, Result> setValue, Func<object> getValue, SettingsMetadata metadata)
            : this(name, value => setValue(value) switch
            {
                SettingsChangeResult change => change,
                FailResult fail => SettingsChangeResult.Fail(fail.FailCode, fail.Reason),
                _ => SettingsChangeResult.Success(),
            }, getValue, metadata)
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

        public override object GetValue(SettingsName name) => _Items[name].GetValue();

        public override SettingsChangeResult SetValue(SettingsName name, object value) => _Items[name].SetValue(value);

        public override SettingsBaseItemMetadata GetMetadata(SettingsName name) => _Items[name].Metadata;

        public override SettingsChangeResult SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            _Items[name].Metadata = metadata;
            return SettingsChangeResult.Success();
        }
    }

    /// <summary>
    /// Publishes the static config items of <typeparamref name="T"/> (properties with a Value and a Metadata), named
    /// after their property, under the class name unless <c>flat</c>.
    /// </summary>
    public class StaticSettingsHandler<T> : SettingsRequestHandler
    {
        private readonly Dictionary<SettingsName, PropertyInfo> _Properties;

        public StaticSettingsHandler(bool flat = false)
        {
            _Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType.GetProperty("Value") != null && property.PropertyType.GetProperty("Metadata") != null)
                .ToDictionary(property => SettingsName.Combine(flat ? null : new SettingsName(typeof(T).Name), property.Name));
        }

        public override IEnumerable<SettingsName> Names => _Properties.Keys;

        private object Item(SettingsName name) => _Properties[name].GetValue(null);

        public override object GetValue(SettingsName name)
        {
            object item = Item(name);
            return item.GetType().GetProperty("Value").GetValue(item);
        }

        public override SettingsChangeResult SetValue(SettingsName name, object value)
        {
            object item = Item(name);
            PropertyInfo property = item.GetType().GetProperty("Value");
            try
            {
                property.SetValue(item, ConvertValue(value, property.PropertyType));
            }
            catch (TargetInvocationException ex)
            {
                return SettingsChangeResult.Fail(FailCode.ValidationFailed, new DisplayableValue<string>(ex.InnerException?.Message));
            }

            return SettingsChangeResult.Success();
        }

        public override SettingsBaseItemMetadata GetMetadata(SettingsName name)
        {
            object item = Item(name);
            return item.GetType().GetProperty("Metadata").GetValue(item) as SettingsBaseItemMetadata;
        }

        public override SettingsChangeResult SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            object item = Item(name);
            item.GetType().GetProperty("Metadata").SetValue(item, metadata);
            return SettingsChangeResult.Success();
        }
    }
}
