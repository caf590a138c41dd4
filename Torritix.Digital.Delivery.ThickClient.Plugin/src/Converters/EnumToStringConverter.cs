/*
 * Turns an enum value into its member name for display, returning an empty string when no name
 * matches or the value is not an enum. It converts one way only.
 */
using System;
using System.Windows.Data;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Converters
{
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retVal = string.Empty;
            try
            {
                foreach (var item in Enum.GetValues(value.GetType()))
                {
                    // Names are compared lower-cased, and a later match overwrites an earlier one.
                    // A value with no named member, such as 7, matches nothing and leaves the
                    // result empty.
                    if (item != null && item.ToString()?.ToLower() == value?.ToString()?.ToLower())
                    {
                        retVal = item != null ? item.ToString() : null;
                    }
                }

                return retVal;
            }
            catch
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
