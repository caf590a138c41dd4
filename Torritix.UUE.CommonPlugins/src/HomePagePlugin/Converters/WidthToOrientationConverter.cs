/*
 * Multi-value WPF converter that picks an orientation string from a width and a height, in that
 * order, using a numeric threshold given in the converter parameter. It answers "Vertical" when
 * either size exceeds the threshold and "Horizontal" in every other case.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Converters
{
    public class WidthToOrientationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A missing or non-numeric parameter gives a threshold of 0, and the next check
                // then returns "Horizontal".
                double threshold = parameter != null && double.TryParse(parameter.ToString(), out double param) ? param : 0;

                if (values == null || values.Length < 2 || threshold == 0)
                {
                    return "Horizontal";
                }

                // Both values must be boxed doubles, or control falls through to "Horizontal".
                // Example: threshold 500 with a 620 by 300 size gives "Vertical"; 480 by 300 gives
                // "Horizontal".
                if (values[0] is double width && values[1] is double height)
                {
                    if (width > threshold || height > threshold)
                    {
                        return "Vertical";
                    }
                    else
                    {
                        return "Horizontal";
                    }
                }
            }
            catch
            {
                // Default orientation
                return "Horizontal";
            }

            // Default orientation
            return "Horizontal";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
