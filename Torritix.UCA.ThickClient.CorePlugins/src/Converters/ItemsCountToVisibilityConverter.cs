/*
 * Turns a count into a Visibility so an element shows only when its bound count is positive.
 */
using BELVEDOR.ThickClient.CorePlugins;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BELVEDOR.ThickClient.CorePlugins.Converters
{
    public class ItemsCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int above zero gives Visible; null, zero, negatives and any non-int
            // value collapse. ConvertBack throws, so bindings must be one-way.
            return value is int count && count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
