/*
 * Shows an element only while none of its bound values is false. Values that are not bools,
 * including null, are ignored, so an empty or all-null input stays Visible.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class BooleanToVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var value in values)
            {
                // A single false among any number of trues is enough to collapse.
                if (value is bool && !(bool)value)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
