/*
 * Works like the enable/disable toggle converter but uses the localized On and Off words:
 * values[0] is a template string, values[1] is the checked flag, and {%value%} in the template is
 * replaced with the chosen word.
 */
using Torritix.UUE.UICommon.Helpers;
using Torritix.UUE.UICommon.Languages;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.UUE.UICommon.Converters
{
    public class A11YToggleSwitchStatusOnOffConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only string targets are supported, so a binding to a property of any other type
            // fails at once.
            if (targetType != typeof(string))
            {
                throw new InvalidOperationException("targetType is not of type string.");
            }

            if (values.Length < 2)
            {
                throw new InvalidOperationException("Must binding more than two value");
            }

            try
            {
                // A null values[0] gives null back from ReplaceToken, while a failed cast on
                // either value is swallowed and ends in an empty string.
                var isChecked = (bool)values[1];
                return TokenHelper.ReplaceToken((string)values[0],
                                                "{%value%}",
                                                isChecked ? Resources.On : Resources.Off);
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
