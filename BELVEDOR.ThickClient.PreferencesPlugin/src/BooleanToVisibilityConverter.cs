using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Boolean To <see cref="Visibility"/>.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Convert Boolean To <see cref="Visibility"/>.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Convert Back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Visibility && (Visibility)value == Visibility.Visible;

        /// <summary>
        /// Provide Value.
        /// </summary>
        /// <param name="serviceProvider">
        /// Service Provider.
        /// </param>
        /// <returns>
        /// <see cref="object"/>.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
