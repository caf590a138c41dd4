using System;
using System.Collections.Generic;
using System.Linq;

namespace BELVEDOR.Common.Extensions
{
    /// <summary>
    /// Argument checks that hand the checked value on, and membership in a set of values.
    /// </summary>
    public static class ObjectExtensions
    {
        public static T RequiresNotNull<T>(this T value, string parameterName)
            where T : class
            => value ?? throw new ArgumentNullException(parameterName);

        public static string RequiresNotNullOrWhiteSpace(this string value, string parameterName)
            => string.IsNullOrWhiteSpace(value) ? throw new ArgumentException($"{parameterName} is null or white space", parameterName) : value;

        public static bool In<T>(this T value, IEnumerable<T> values) => values.Contains(value);
    }
}
