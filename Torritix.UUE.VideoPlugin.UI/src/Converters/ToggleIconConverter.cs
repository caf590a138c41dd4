/*
 * Picks the application Style for a mode's toggle icon. The key is either a ColorProfileWin32.MODE
 * value or a Dolby mode string. It falls back to MovieToggleIconStyle when the value is null,
 * unmapped, or its resource is not a Style.
 */
using Torritix.UUE.VideoPlugin.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class ToggleIconConverter : IValueConverter
    {
        /// <summary>
        /// Keys mix boxed enum values and strings and are compared by Equals. The string "VIBRANT"
        /// does not match MODE.VIBRANT, and the Dolby keys are case-sensitive. Each style name must
        /// exist as an application resource, because FindResource throws when a key is missing.
        /// </summary>
        private readonly Dictionary<object, string> _modeMaps = new()
        {
            { ColorProfileWin32.MODE.VIBRANT, "VibrantToggleIconStyle" },
            { ColorProfileWin32.MODE.INTERNET, "InternetToggleIconStyle" },
            { ColorProfileWin32.MODE.PHOTO, "PhotoToggleIconStyle" },
            { ColorProfileWin32.MODE.CINEMA, "CinemaToggleIconStyle" },
            { ColorProfileWin32.MODE.HDVIDEO, "HdVideoToggleIconStyle" },
            { ColorProfileWin32.MODE.MOVIE, "MovieToggleIconStyle" },
            { ColorProfileWin32.MODE.SPORTS, "SportsToggleIconStyle" },
            { ColorProfileWin32.MODE.ANIMATION, "AnimationToggleIconStyle" },
            { ColorProfileWin32.MODE.COMFORTVIEW, "ComfortViewToggleIconStyle" },
            { "Bright", "BrightToggleIconStyle" },
            { "Dark", "DarkToggleIconStyle" },
            { "Vivid", "VividToggleIconStyle" },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && _modeMaps.TryGetValue(value, out var styleName)
                && Application.Current.FindResource(styleName) is Style style)
            {
                return style;
            }

            // The fallback is returned without checking that it is a Style.
            return Application.Current.FindResource("MovieToggleIconStyle");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
