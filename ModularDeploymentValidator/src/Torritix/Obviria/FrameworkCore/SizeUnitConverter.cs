/*
 * A type converter that turns strings into SizeUnit values through SizeUnit.Parse and formats them
 * back with ToString; all other types are left to the TypeConverter base, which reports them as
 * unsupported.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore
{
    public class SizeUnitConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any error thrown by SizeUnit.Parse passes to the caller, and culture is not used.
            if (value is string str)
                return SizeUnit.Parse(str);

            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // value is cast to SizeUnit, so a value of another type fails with a cast exception.
            if (destinationType == typeof(string))
                return ((SizeUnit)value).ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
