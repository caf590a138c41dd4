/*
 * Builds an accessibility string for a toggle switch from two bound values: values[0] is a
 * template string and values[1] is the checked flag. The {%value%} token in the template is
 * replaced, through TokenHelper.ReplaceToken, with the localized Enable text when the flag is true
 * and the Disable text otherwise.
 */
using Torritix.UUE.UICommon.Helpers;
using Torritix.UUE.UICommon.Languages;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.UUE.UICommon.Converters
{
    public class A11YToggleSwitchStatusEnabledDisabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new InvalidOperationException("targetType is not of type string.");
            }

            // Fewer than two bound values is a binding setup error, so the converter throws
            // instead of returning text.
            if (values.Length < 2)
            {
                throw new InvalidOperationException("Must binding more than two value");
            }

            try
            {
                // If values[1] is null or not a bool, or values[0] is not a string, the cast
                // throws, the exception is swallowed and the result is an empty string.
                var isChecked = (bool)values[1];
                return TokenHelper.ReplaceToken((string)values[0],
                                                "{%value%}",
                                                isChecked ? Resources.Enable : Resources.Disable);
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Convert back
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
