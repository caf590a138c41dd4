/*
 * Formats the text shown beside a colour-profile slider, with values[0] as the int slider value
 * and values[1] as the VCP code. A first value that is not an int gives an empty string.
 * IColorProfileService's IsAdvanceMode chooses between a plain percent and advanced formatting. In
 * advanced formatting, white-point positions become colour temperatures and other features become
 * percents.
 */
using Torritix.UUE.VideoPlugin.Core;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

#pragma warning disable S1006

namespace Torritix.UUE.VideoPlugin.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class SliderValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string res = string.Empty;
            // A non-int first value, such as an unresolved binding value, returns empty. A null or
            // empty array passes this check.
            if (values != null && values.Length != 0 && values[0] is not int)
            {
                return res;
            }

            if ((!VideoPlugin.Ioc.GetService<IColorProfileService>().IsAdvanceMode) && values.Any())
            {
                // Only the exact name "de-DE" gets the wider spacing. For example, 50 shows as "50
                // %" there and as "50%" elsewhere, while de-AT uses the plain form.
                if(CultureInfo.CurrentUICulture.Name != "de-DE")
                {
                    res = string.Format("{0:0}%", (int)values[0]);
                }
                else
                {
                    res = string.Format("{0:0}  %", (int)values[0]);
                }
                return res;
            }
            // Advanced formatting needs exactly two values. Any other count returns an empty
            // string.
            if (values.Length == 2)
            {
                int sliderValue = (int)values[0];
                if ((ColorProfileWin32.VCP)values[1] == ColorProfileWin32.VCP.WHITE_POINT)
                {
                    // Position 3 gives "9300K", and positions outside 0–4 leave the text empty.
                    // This table must stay in step with AutomationNameForSliderConverter.
                    switch (sliderValue)
                    {
                        case 0:
                            res = "5000K";
                            break;
                        case 1:
                            res = "6500K";
                            break;
                        case 2:
                            res = "8200K";
                            break;
                        case 3:
                            res = "9300K";
                            break;
                        case 4:
                            res = "10000K";
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    res = string.Format("{0:0}%", sliderValue);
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
