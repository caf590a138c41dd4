/*
 * Turns a boolean binding into a grid column width. True gives a star-sized column that takes the
 * remaining space, and false collapses the column to zero width.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Torritix.UUE.PowerPlugin.UI.ChargingMode.Converters
{
    public class ChargeModeToColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
            {
                return new GridLength(1, GridUnitType.Star);
            }

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter only works one way, so converting back always throws.
            throw new NotSupportedException();
        }
    }
}
