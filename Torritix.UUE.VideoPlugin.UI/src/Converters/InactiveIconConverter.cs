/*
 * Picks an icon through ResourceHelper.GetIcon for a panel mode or a Dolby Vision mode, passing
 * false as the second argument. Panel modes are recognized through the INTERNALPANELMODE enum.
 * Dolby names are recognized case-insensitively. Null and anything else yield no icon.
 */
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.UI.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class InactiveIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Enum.IsDefined accepts an INTERNALPANELMODE value, a value of its underlying integer
            // type or a member name string, and it throws ArgumentException for a value of any
            // other enum type.
            if (Enum.IsDefined(typeof(ColorProfileWin32.INTERNALPANELMODE), value))
            {
                // Panel mode names are passed in their original case.
                return ResourceHelper.GetIcon(value?.ToString() ?? string.Empty, false);
            }
            else if (value?.ToString()?.ToUpper() == "BRIGHT" || value?.ToString()?.ToUpper() == "VIVID" || value?.ToString()?.ToUpper() == "DARK")
            {
                // Dolby names are upper-cased before lookup, so "Vivid" requests the icon "VIVID".
                return ResourceHelper.GetIcon(value?.ToString()?.ToUpper() ?? string.Empty, false);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
