/*
 * Negates a bool for one-way bindings; a null or non-bool input yields null, and converting back
 * throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var boolValue = (bool)value;
                return !boolValue;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that writes back through this converter fails here.
            throw new NotSupportedException();
        }
    }
}
