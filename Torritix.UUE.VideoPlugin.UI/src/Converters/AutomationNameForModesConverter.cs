/*
 * Builds an accessibility name for a mode button from two bound values: values[0] is the mode and
 * values[1] is a bool that marks it as selected. The parameter chooses which converter turns the
 * mode into text. The selection word is appended last.
 */
using Torritix.UUE.VideoPlugin.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    public class AutomationNameForModesConverter : IMultiValueConverter
    {
        private ColorProfileModeConverter colorProfileModeConverter = new();
        private DolbyModesConverter dolbyModeConverter = new();
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any())
            {
                string res = string.Empty;
                // A ConverterParameter is required. Any value other than "Colorprofile" or "Dolby"
                // leaves res empty, so the name is only the selection suffix.
                if (parameter.Equals("Colorprofile"))
                {
                    res = colorProfileModeConverter.Convert(values[0], targetType, parameter, culture).ToString();
                }
                else if (parameter.Equals("Dolby"))
                {
                    res = dolbyModeConverter.Convert(values[0], targetType, parameter, culture).ToString();
                }
                // Only the exact text "HDVIDEO" is rewritten to the spaced form.
                if (res.Equals("HDVIDEO"))
                {
                    res = "HD VIDEO";
                }
                // values[1] must be a bool. For example, a selected "Dark" Dolby mode yields the
                // localized Dark title followed by " Selected".
                string selectionStatus = (bool)values[1] ? " Selected" : " Nonselected";

                return res.ToString() + selectionStatus;

            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
