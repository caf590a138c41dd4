/*
 * Converts between raw values and boxed ConfigValue<T> objects when T is known only at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.Configuration
{
    internal static class ConfigValueConvert
    {
        public static object FromSimple(object value)
        {
            // The value's runtime type drives the lookup, so null cannot be resolved here; the
            // two-argument overload accepts null for reference types.
            if (value is null)
                throw new ArgumentNullException(nameof(value));

            return FromSimple(value.GetType(), value);
        }

        public static object FromSimple(Type valueType, object value)
        {
            // Builds, once per type, a compiled lambda that casts the object to that type and
            // calls ConfigValue's non-public (T, bool?) constructor with a null flag, so
            // FromSimple(typeof(int), 5) yields a boxed ConfigValue<int> holding 5 with IsDefault
            // null. Later calls reuse the cached delegate.
            if (!_TypeToCreateMap.TryGetValue(valueType, out var func))
            {
                ConstructorInfo ctor =
                    typeof(ConfigValue<>).MakeGenericType(valueType)
                        .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                            new[] {valueType, typeof(bool?)}, null)!;

                var param = Expression.Parameter(typeof(object), "Value");
                _TypeToCreateMap.Add(valueType,
                    func = Expression
                        .Lambda<Func<object, object>>(
                            Expression.Convert(
                                Expression.New(ctor, Expression.Convert(param, valueType),
                                    Expression.Constant(null, typeof(bool?))), typeof(object)), param).Compile());
            }

            return func(value);
        }

        public static object? ToSimple(object configValue)
        {
            if (configValue is IConfigValue value)
            {
                return value.Value;
            }

            throw new ArgumentException("Value expected to be of ConfigValue<T> type", nameof(configValue));
        }

        private static readonly Dictionary<Type, Func<object, object>> _TypeToCreateMap = [];
    }
}
