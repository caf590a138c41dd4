/*
 * Turns a bound value into its active icon. A value that Enum.IsDefined accepts for
 * INTERNALPANELMODE is looked up by its text, and the strings Bright, Vivid or Dark in any letter
 * case are looked up by their upper-case form. Anything else, null included, gives null, and
 * converting back throws.
 */
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.UI.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows.Data;

namespace Torritix.UUE.VideoPlugin.UI.Converters
{    [ExcludeFromCodeCoverage]
    public class ActiveIconConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            // Caso 1: si es un modo INTERNALPANELMODE
            if (Enum.IsDefined(typeof(ColorProfileWin32.INTERNALPANELMODE), value))
                return ResourceHelper.GetIcon(value?.ToString() ?? string.Empty, true);
            // Caso 2: Dolby Vision modes (strings)
            if (value?.ToString()?.ToUpper() == "BRIGHT" || value?.ToString()?.ToUpper() == "VIVID" || value?.ToString()?.ToUpper() == "DARK")
                return ResourceHelper.GetIcon(value?.ToString()?.ToUpper() ?? string.Empty, true);

            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }
}
