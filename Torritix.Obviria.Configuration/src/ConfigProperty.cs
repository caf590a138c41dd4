/*
 * Adapts one reflected property, whose type is either a ConfigValue<T> or a ConfigItem<T>, to the
 * untyped IConfigProperty interface. The constructor picks one of two accessors by inspecting the
 * property type's interfaces. Every operation then asks a helper for a getter or setter delegate
 * bound to the chosen accessor. Incoming values are converted to T, element by element for arrays,
 * and stored as explicitly set, while reset stores the marked default; metadata exists only for
 * item-backed properties.
 */
using System;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.Configuration
{
    internal sealed class ConfigProperty<T> : IConfigProperty
    {
        #region IConfigProperty implementation

        public string Name
        {
            get { return _PropertyInfo.Name; }
        }

        public ConfigProperty(PropertyInfo propertyInfo)
        {
            _PropertyInfo = propertyInfo;
            // Only attributes declared directly on the property count, since inherit is false.
            _ExportIgnore = propertyInfo.GetCustomAttributes(false).OfType<ExportIgnoreAttribute>().Any();

            // Whichever of IConfigValue or IConfigItem comes first in interface order decides the
            // accessor; if the property type implements neither, both stay null and every later
            // operation throws InvalidOperationException.
            foreach (Type interfaceType in propertyInfo.PropertyType.GetInterfaces())
            {
                if (interfaceType == typeof(IConfigValue))
                {
                    _ValueAccessor = new StaticPropertyAccessor<ConfigValue<T>>(propertyInfo);
                    break;
                }

                if (interfaceType == typeof(IConfigItem))
                {
                    _ItemAccessor = new StaticPropertyAccessor<ConfigItem<T>>(propertyInfo);
                    break;
                }
            }
        }

        Type IConfigProperty.GetValueType()
        {
            return typeof(T);
        }

        IConfigValue IConfigProperty.GetValue()
        {
            Func<ConfigValue<T>> getter = GetValueGetter();
            // The getter is resolved before the ignore check, so a property with no accessor still
            // throws; an ignored one reports the marked default instead of its stored value.
            return _ExportIgnore ? ConfigValue<T>.Default : getter();
        }

        object? IConfigProperty.SetValue(object? value)
        {
            Func<ConfigValue<T>, object?> setter = GetValueSetter();
            // Null stores default(T) flagged as not default, which differs from the marked default
            // that ResetValue stores.
            if (value is null)
            {
                return setter(new(default, false));
            }

            Type elementType = typeof(T);
            Type valueType = value.GetType();
            // Array targets are converted element by element: for T of int[] and a three-element
            // object[] source, a new int[3] is filled with each element passed through
            // ConvertEx.ChangeType.
            if (elementType.IsArray && elementType.HasElementType)
            {
                Type psysicalType = elementType.GetElementType()!;
                if (valueType.IsArray)
                {
                    Array array = (Array) value;
                    int length = array.Length;
                    Array converted = Array.CreateInstance(psysicalType, length);
                    int i = 0;
                    foreach (object obj in array)
                    {
                        converted.SetValue(ConvertEx.ChangeType(obj, psysicalType), i++);
                    }

                    return setter(new((T) (object) converted, false));
                }
                
                throw new ArgumentException("Value for the property of '" + elementType.FullName +
                                                    "' type is expected to be an array");
                
            }
            
            // A non-array target rejects array input instead of trying to convert it as a whole.
            if (valueType.IsArray)
            {
                throw new ArgumentException("Value for the property of '" + elementType.FullName +
                                                    "' type is expected to be a non-array");
                
            }

            return setter(new((T) ConvertEx.ChangeType(value, elementType), false));
        }

        object? IConfigProperty.ResetValue()
        {
            return GetValueSetter().Invoke(ConfigValue<T>.Default);
        }

        ConfigMetadata? IConfigProperty.GetMetadata()
        {
            return GetMetadataGetter().Invoke();
        }

        object? IConfigProperty.SetMetadata(ConfigMetadata? metadata)
        {
            return GetMetadataSetter().Invoke(metadata);
        }

        #endregion
        #region Helper methods

        private Func<ConfigValue<T>> GetValueGetter()
        {
            if (_ValueAccessor is not null)
            {
                return () => _ValueAccessor.GetValue();
            }

            if (_ItemAccessor is not null)
            {
                // The item is read from the property each time the delegate runs, not captured
                // once.
                return () => _ItemAccessor.GetValue().GetValue();
            }

            throw new InvalidOperationException("Either value ot item accessor must be initialized");
        }

        /// <summary>
        /// Value-backed properties carry no metadata: the getter yields null and the matching
        /// setter ignores its input.
        /// </summary>
        private Func<ConfigMetadata?> GetMetadataGetter()
        {
            if (_ValueAccessor is not null)
            {
                return () => null;
            }

            if (_ItemAccessor is not null)
            {
                return () => _ItemAccessor.GetValue().GetMetadata();
            }

            throw new InvalidOperationException("Either value ot item accessor must be initialized");
        }

        /// <summary>
        /// Value-backed setters write the property and return null; item-backed ones read the
        /// current item and return whatever its SetValue gives back.
        /// </summary>
        private Func<ConfigValue<T>, object?> GetValueSetter()
        {
            if (_ValueAccessor is not null)
            {
                return val =>
                {
                    _ValueAccessor.SetValue(val);
                    return null;
                };
            }

            if (_ItemAccessor is not null)
            {
                return val => _ItemAccessor.GetValue().SetValue(val);
            }

            throw new InvalidOperationException("Either value ot item accessor must be initialized");
        }

        private Func<ConfigMetadata?, object?> GetMetadataSetter()
        {
            if (_ValueAccessor is not null)
            {
                return _ => null;
            }

            if (_ItemAccessor is not null)
            {
                return metadata => _ItemAccessor.GetValue().SetMetadata(metadata);
            }

            throw new InvalidOperationException("Either value ot item accessor must be initialized");
        }

        #endregion Helper methods
        #region Data members

        private readonly PropertyInfo _PropertyInfo;
        private readonly bool _ExportIgnore;
        private readonly StaticPropertyAccessor<ConfigValue<T>>? _ValueAccessor;
        private readonly StaticPropertyAccessor<ConfigItem<T>>? _ItemAccessor;

        #endregion Data members
    }
}
