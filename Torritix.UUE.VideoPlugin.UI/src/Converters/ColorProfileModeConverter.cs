/*
 * Turns a colour profile mode into a localized display label for one-way WPF bindings. A fixed
 * table pairs MODE members with resource strings. Convert parses the bound value's text as a MODE
 * and looks it up in that table, or returns the value as it came in. ConvertBack only throws, so
 * the converter supports display and not editing.
 */
using Torritix.UUE.VideoPlugin.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Torritix.UUE.VideoPlugin.UI.Languages;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    /// <summary>
    /// Maps a colour profile mode to its localized label; values that do not parse as a MODE are
    /// returned unchanged.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ColorProfileModeConverter : IValueConverter
    {
        /// <summary>
        /// Every MODE that can be bound must have an entry here; a parsed mode missing from this
        /// table makes Convert throw KeyNotFoundException rather than fall back.
        /// </summary>
        private readonly Dictionary<ColorProfileWin32.MODE, string> _modeToStrings = new()
        {
            { ColorProfileWin32.MODE.EXTERNALMONITOR_ADOBERGB, Resources.Video_EXTERNALMONITOR_ADOBERGB_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_ADOBERGB1, Resources.Video_EXTERNALMONITOR_ADOBERGB1_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_ADOBERGB2, Resources.Video_EXTERNALMONITOR_ADOBERGB2_Mode },
            { ColorProfileWin32.MODE.ANIMATION, Resources.Video_ANIMATION_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_BT2020, Resources.Video_EXTERNALMONITOR_BT2020_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_CAL2, Resources.Video_EXTERNALMONITOR_CAL2_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_CALI, Resources.Video_EXTERNALMONITOR_CALI_Mode },
            { ColorProfileWin32.MODE.CINEMA, Resources.Video_CINEMA_Mode },
            { ColorProfileWin32.MODE.COMFORTVIEW, Resources.Video_COMFORTVIEW_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_COMFORTVIEW, Resources.Video_EXTERNALMONITOR_COMFORTVIEW_Mode },
            { ColorProfileWin32.MODE.CUSTOM, Resources.Video_CUSTOM_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_CUSTOM2, Resources.Video_EXTERNALMONITOR_CUSTOM2_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_CUSTOM3, Resources.Video_EXTERNALMONITOR_CUSTOM3_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_CUSTOMER_COLOR, Resources.Video_EXTERNALMONITOR_CUSTOMER_COLOR_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_DCIP3, Resources.Video_EXTERNALMONITOR_DCIP3_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_DICOM, Resources.Video_EXTERNALMONITOR_DICOM_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_GAME, Resources.Video_EXTERNALMONITOR_GAME_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_HDR10, Resources.Video_EXTERNALMONITOR_HDR10_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_HLG, Resources.Video_EXTERNALMONITOR_HLG_Mode },
            { ColorProfileWin32.MODE.HDVIDEO, Resources.Video_HDVIDEO_Mode },
            { ColorProfileWin32.MODE.INTERNET, Resources.Video_INTERNET_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_5000K, Resources.Video_EXTERNALMONITOR_5000K_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_5700K, Resources.Video_EXTERNALMONITOR_5700K_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_6500K, Resources.Video_EXTERNALMONITOR_6500K_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_7500K, Resources.Video_EXTERNALMONITOR_7500K_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_9300K, Resources.Video_EXTERNALMONITOR_9300K_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_10000K, Resources.Video_EXTERNALMONITOR_10000K_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_MOVIE, Resources.Video_EXTERNALMONITOR_MOVIE_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_MULTIMEDIA, Resources.Video_EXTERNALMONITOR_MULTIMEDIA_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_REC709, Resources.Video_EXTERNALMONITOR_REC709_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_SRGB, Resources.Video_EXTERNALMONITOR_SRGB_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_STANDARD, Resources.Video_EXTERNALMONITOR_STANDARD_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_WARM, Resources.Video_EXTERNALMONITOR_WARM_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_XVMODE, Resources.Video_EXTERNALMONITOR_XVMODE_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_CUSTOM1, Resources.Video_EXTERNALMONITOR_CUSTOM1_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_PAPER, Resources.Video_EXTERNALMONITOR_PAPER_Mode },
            { ColorProfileWin32.MODE.EXTERNALMONITOR_NATIVE, Resources.Video_EXTERNALMONITOR_NATIVE_Mode },
            { ColorProfileWin32.MODE.MOVIE, Resources.Video_MOVIE_Mode },
            { ColorProfileWin32.MODE.OFF, Resources.Video_OFF_Mode },
            { ColorProfileWin32.MODE.PHOTO, Resources.Video_PHOTO_Mode },
            { ColorProfileWin32.MODE.SPORTS, Resources.Video_SPORTS_Mode },
            { ColorProfileWin32.MODE.VIBRANT,Resources.Video_VIBRANT_Mode }
        };

        /// <summary>
        /// The value is read through ToString, so a boxed MODE and its name as a string give the
        /// same result. Example: MODE.CINEMA or "CINEMA" both yield Resources.Video_CINEMA_Mode,
        /// while "cinema" fails the parse and comes back as "cinema". A null value skips the parse
        /// entirely.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryParse is case-sensitive here, unlike the feature converter, so value must match
            // the enum name's case; a numeric string also parses and then needs a matching entry.
            if (value != null && Enum.TryParse<ColorProfileWin32.MODE>(value.ToString(), out var mode))
            {
                // The label was read from Resources when this converter instance was built,
                // because the table is a field initializer. A UI language change after that is not
                // reflected until a new converter instance exists.
                return _modeToStrings[mode];
            }
            // The fallback returns the original object, not its string form, so an unparsed value
            // keeps its type and a null stays null.
            return value;
        }

        /// <summary>
        /// Any binding that pushes a value back through this converter, such as a TwoWay binding,
        /// raises NotImplementedException, so only one-way bindings can use it.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
