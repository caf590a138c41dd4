/*
 * Binds a BatteryChargeModeModel to one boolean per option, with the option's name passed as the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Torritix.UUE.CoreCommon.Power.Models;

namespace Torritix.UUE.PowerPlugin.UI.ChargingMode.Converters;

public class ChargingModeToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value or parameter yields an empty string, not false.
        if (parameter == null || value == null)
        {
            return string.Empty;
        }
        // True only when the value parses as the enum and its name equals the parameter text.
        return Enum.TryParse<BatteryChargeModeModel>(value.ToString(), out BatteryChargeModeModel result) && result.ToString() == parameter.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Unchecking writes nothing back, so only the selected option updates the source.
        if (value is false)
        {
            return Binding.DoNothing;
        }
        if (parameter != null)
        {
            // A parameter that does not parse, or a missing one, returns an empty string instead
            // of an enum value.
            if (!Enum.TryParse<BatteryChargeModeModel>(parameter.ToString(), out BatteryChargeModeModel result))
            {
                return string.Empty;
            }
            return result;
        }
        return string.Empty;
    }
}
