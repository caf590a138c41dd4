using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Converters
{
    [ExcludeFromCodeCoverage]
    internal class ScreenEffectToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Compares by string form, so an enum value matches a ConverterParameter written as its
        /// member name in XAML.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or parameter yields an empty string rather than false, so the target
            // never receives a bool for that case.
            if (parameter == null || value == null)
            {
                return string.Empty;
            }

            return value.ToString() == parameter.ToString();
        }

        /// <summary>
        /// Gives back the parameter text when the tile is checked; unchecking a radio-style tile
        /// leaves the source as it is.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is false)
            {
                return Binding.DoNothing;
            }
            if (parameter != null)
            {
                return parameter.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
