/*
 * Maps the Dolby Vision mode names Vivid, Bright and Dark to localized titles from the DolbyVision
 * resources. The lookup is exact and case-sensitive on value.ToString(). Null passes through
 * unchanged.
 */
using Torritix.UUE.VideoPlugin.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Torritix.UUE.VideoPlugin.UI.DolbyVision.Languages;
using System.Windows.Data;

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class DolbyModesConverter : IValueConverter
    {
        /// <summary>
        /// These keys must match the bound mode text exactly, including case, because the lookup
        /// below uses the dictionary indexer.
        /// </summary>
        private const string DV_VIVID_MODE = "Vivid";
        private const string DV_BRIGHT_MODE = "Bright";
        private const string DV_DARK_MODE = "Dark";



        /// <summary>
        /// The title and description strings are not read by Convert.
        /// </summary>
        private const string DV_DOLBY_TITLE = "Dolby Vision";
        private const string DV_VIVID_DESCRIPTION = "Optimized for bold imagery with boosted brightness and colors";
        private const string DV_BRIGHT_DESCRIPTION = "Optimized for bright environments";
        private const string DV_DARK_DESCRIPTION = "Optimized for cinematic viewing in dark environments";
        private const string DV_DOLBY_DESCRIPTION = "Optimize for your environments";
        private readonly Dictionary<string, string> _modeToStrings = new()
        {
            { DV_BRIGHT_MODE, Resources.Bright_Mode_Title },
            { DV_DARK_MODE, Resources.Dark_Mode_Title },
            { DV_VIVID_MODE, Resources.Vivid_Mode_Title },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value != null)
            {
                // Any other non-null value, including "dark" in lower case, makes the indexer
                // throw KeyNotFoundException instead of returning a default.
                return _modeToStrings[value.ToString()];
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
