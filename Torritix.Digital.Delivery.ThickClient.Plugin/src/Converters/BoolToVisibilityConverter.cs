/*
 * Converts between bool and WPF Visibility for bindings: true shows the element and anything else
 * collapses it, while converting back gives true only for Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value counts as false.
            var flag = value is bool b && b;
            return flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
