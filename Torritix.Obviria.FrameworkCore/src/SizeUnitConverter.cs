using System;
using System.ComponentModel;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Provides a custom type converter for the <see cref="SizeUnit"/> class.
    /// </summary>
    public class SizeUnitConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to instance of <see cref="SizeUnit"/>.
        /// </summary>
        /// <param name="context"><see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
        /// <returns><c>true</c> if instance of source type can be converted to the <see cref="SizeUnit"/> instance; otherwise, <c>false</c>.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Strings are accepted in addition to whatever the base converter allows.
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given object to the <see cref="SizeUnit"/>.
        /// </summary>
        /// <param name="context"> <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">An <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="object"/> to convert.</param>
        /// <returns>An <see cref="object"/> that represents the converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The culture is not passed to SizeUnit.Parse, so parsing does not depend on it.
            if (value is string strValue)
                return SizeUnit.Parse(strValue);

            // Non-string values go to the base converter, which throws NotSupportedException for
            // types it cannot handle.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to specified type, using the specified context.
        /// </summary>
        /// <param name="context"> <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns><c>true</c> if this converter can perform the conversion; otherwise, <c>false</c>.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Strings are offered in addition to whatever the base converter allows.
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts the given <see cref="SizeUnit"/> instance to the specified type by using the specified context and culture information.
        /// </summary>
        /// <param name="context"> <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">An <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="SizeUnit"/> instance to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the <see cref="SizeUnit"/> instance to.</param>
        /// <returns>An <see cref="object"/> that represents the converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The value must be a SizeUnit, because the cast throws for any other type. The text
            // comes from SizeUnit's own ToString and ignores the culture argument.
            if (destinationType == typeof(string))
                return ((SizeUnit)value).ToString();

            // Other destination types are left to the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
