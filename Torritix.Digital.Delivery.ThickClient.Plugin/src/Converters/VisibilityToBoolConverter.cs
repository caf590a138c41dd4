/*
 * Maps Visibility to bool and back for bindings. Hidden and Collapsed both read as false, and
 * false maps back to Collapsed, never Hidden.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Converters
{
    public class VisibilityToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                Visibility visibility = (Visibility)value;
                return visibility == Visibility.Visible;
            }

            // Null or any non-Visibility value reads as false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
            bool boolValue = (bool)value;
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }

            // A null or non-bool value from the target collapses the element.
            return Visibility.Collapsed;
        }
    }
}
