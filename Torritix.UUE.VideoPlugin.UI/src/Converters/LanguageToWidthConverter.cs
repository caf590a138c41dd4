/*
 * Returns a width based on the current UI language: the first number for English and the second
 * for any other language.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    public class LanguageToWidthConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int defaultWidth = 100;
            int translatedWidth = 200;

            if (parameter != null)
            {
                string[] widths = parameter.ToString().Split(',');
                // The parameter format is "default,translated", for example "120,180". With any
                // other number of parts, the defaults 100 and 200 are kept.
                if (widths.Length == 2)
                {
                    // int.TryParse writes 0 when it fails, so "abc,180" gives 0 as the English
                    // width.
                    int.TryParse(widths[0], out defaultWidth);
                    int.TryParse(widths[1], out translatedWidth);
                }
            }

            // The culture argument is ignored. Any "en" culture, such as en-GB, counts as English.
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? defaultWidth : translatedWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
