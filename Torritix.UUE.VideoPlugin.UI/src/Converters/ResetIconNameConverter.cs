/*
 * Builds an accessibility name by prefixing "Reset " to the mode in values[0]. HDVIDEO is spelled
 * with a space.
 */
using Torritix.UUE.VideoPlugin.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class ResetIconNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string iconName = "Reset ";
            // The mode only matches when it is a string, and the rewrite writes back into the
            // caller's values array. For example, "HDVIDEO" gives "Reset HD VIDEO".
            if (values[0].Equals("HDVIDEO"))
            {
                values[0] = "HD VIDEO";
            }
            string colorProfileMode = values[0].ToString();
            return iconName + colorProfileMode;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
