/*
 * Turns a feature name or VCP value into localized display text. The input is normalized first:
 * spaces become underscores, and "temperature" becomes WHITE_POINT. Then it is upper-cased, parsed
 * as a VCP member and looked up in the table. Anything that does not parse is returned as it
 * stands after that normalization.
 */
using Torritix.UUE.VideoPlugin.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Data;
using Torritix.UUE.VideoPlugin.UI.Languages;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class ColorProfileFeatureConverter : IValueConverter
    {
        /// <summary>
        /// Only VCP members listed here can be converted. A member that parses but has no entry
        /// here makes the indexer on the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ColorProfileWin32.VCP, string> _vcpToStrings = new()
        {
            { ColorProfileWin32.VCP.BRIGHTNESS, Resources.Video_BRIGHTNESS_VCP },
            { ColorProfileWin32.VCP.CONTRAST, Resources.Video_CONTRAST_VCP },
            { ColorProfileWin32.VCP.WHITE_POINT, Resources.Video_WHITE_POINT_VCP },
            { ColorProfileWin32.VCP.RED_GAIN , Resources.Video_RED_GAIN_VCP },
            { ColorProfileWin32.VCP.GREEN_GAIN, Resources.Video_GREEN_GAIN_VCP },
            { ColorProfileWin32.VCP.BLUE_GAIN, Resources.Video_BLUE_GAIN_VCP },
            { ColorProfileWin32.VCP.GAMMA, Resources.Video_GAMMA_VCP },
            { ColorProfileWin32.VCP.SATURATION, Resources.Video_SATURATION_VCP },
            { ColorProfileWin32.VCP.BLACK_LEVEL, Resources.Video_BLACK_LEVEL_VCP },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: "Black level" becomes "Black_level", and after upper-casing at the parse it
            // reads "BLACK_LEVEL", which maps to Resources.Video_BLACK_LEVEL_VCP.
            if (value != null && value.ToString()!.Contains(" "))
            {
                value = value.ToString()!.Replace(" ", "_");
            }
            // Compared after upper-casing, so "Temperature" and "TEMPERATURE" both match.
            if (value != null && value.ToString()!.ToUpper().Equals("TEMPERATURE"))
            {
                value = "WHITE_POINT";
            }
            // Enum.TryParse also accepts numeric strings, so a digit string parses to the enum
            // value with that number.
            if (value != null && Enum.TryParse<ColorProfileWin32.VCP>(value.ToString()!.ToUpper(), out var mode))
            {
                return _vcpToStrings[mode];
            }
            // An unmatched input that contained spaces comes back with underscores, not in its
            // original form.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
