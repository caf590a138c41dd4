/*
 * Builds the accessibility name of a colour-profile slider: the localized feature name from
 * values[0], then the slider reading. IColorProfileService is resolved through VideoPlugin.Ioc on
 * every call, and its IsAdvanceMode picks the format. Simple mode appends a percent with no space.
 * Advanced mode needs three values and turns white-point positions into colour temperatures.
 */
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using System;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    public class AutomationNameForSliderConverter : IMultiValueConverter
    {
        private ColorProfileFeatureConverter colorProfileFeatureConverter = new();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string res = string.Empty;
            // Resolved on each conversion, so a mode switch takes effect the next time the binding
            // re-evaluates.
            IColorProfileService colorProfileService = VideoPlugin.Ioc.GetService<IColorProfileService>();
            // The feature text is computed before either branch, so values[0] is read in every
            // case.
            object featureConverted = colorProfileFeatureConverter.Convert(values[0], targetType, parameter, culture);
            if ((!colorProfileService.IsAdvanceMode) && values.Any())
            {
                // Simple mode: brightness at 75 gives the localized brightness name directly
                // followed by "75%", with no space.
                res = featureConverted?.ToString() + string.Format("{0:0}%", (int)values[1]);
                return res;
            }
            // Advanced mode expects feature, int slider value and VCP code. Any other count
            // returns an empty string.
            if (values.Length == 3)
            {
                int sliderValue = (int)values[1];
                if ((ColorProfileWin32.VCP)values[2] == ColorProfileWin32.VCP.WHITE_POINT)
                {
                    res = featureConverted.ToString();
                    // The slider position picks a temperature, so position 1 appends "6500K".
                    // Positions outside 0–4 leave only the feature name. This table matches the
                    // one in SliderValueConverter, so the two should be changed together.
                    switch (sliderValue)
                    {
                        case 0:
                            res += "5000K";
                            break;
                        case 1:
                            res += "6500K";
                            break;
                        case 2:
                            res += "8200K";
                            break;
                        case 3:
                            res += "9300K";
                            break;
                        case 4:
                            res += "10000K";
                            break;
                        default:
                            break;
                    }
                }
                else
                {

                    // Other features get a space before the percent, so 40 gives the name followed
                    // by " 40%".
                    res = featureConverted?.ToString() + string.Format(" {0:0}%", sliderValue);
                }
            
            }
            return res;

        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
