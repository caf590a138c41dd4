/*
 * Turns a BatteryInfoChargeState into the percentage text for the battery panel. The result is
 * "--" when the battery is not operational or the level falls outside 0 to 100, and otherwise the
 * level as digits. Any other input passes through unchanged, and ConvertBack always throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Models;

namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Converters
{
    public class ChargeValueStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BatteryInfoChargeState batteryInfo)
            {
                if (!batteryInfo.IsOperational)
                {
                    return "--";
                }

                string result = batteryInfo.ChargeLevel >= 0 && batteryInfo.ChargeLevel <= 100 ? $"{batteryInfo.ChargeLevel}" : "--";
                // The text holds no format placeholders, so string.Format returns it unchanged.
                return string.Format(System.Globalization.CultureInfo.CurrentUICulture, result);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
