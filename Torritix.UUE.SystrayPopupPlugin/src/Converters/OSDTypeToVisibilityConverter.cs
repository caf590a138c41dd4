/*
 * Turns an OSDType into Visibility for XAML bindings: the element is Visible only when the
 * converter parameter equals the enum value's ToString() name, and Collapsed otherwise. A target
 * type other than Visibility, a value that is not an OSDType, or a parameter that is not a string
 * throws InvalidOperationException, and they are checked in that order. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Torritix.UUE.SystrayPopupPlugin.Model;

namespace Torritix.UUE.SystrayPopupPlugin.Converters
{
    /// <summary>
    /// Converter to convert OSD type to visibility
    /// </summary>
    public class OSDTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert objects based on paramters
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target type is checked first, so a binding to a non-Visibility property fails
            // even when the value and parameter are valid.
            if (targetType == typeof(Visibility))
            {
                if (value is OSDType)
                {
                    if (parameter is string)
                    {
                        if (value is OSDType osdType)
                        {
                            string stringParam = parameter as string;

                            // Ordinal, case-sensitive match: the parameter must spell the enum
                            // member exactly as ToString() prints it, or the element collapses.
                            if (osdType.ToString() == stringParam)
                            {
                                return Visibility.Visible;
                            }
                        }

                        // A string parameter that names a different member, or an empty string,
                        // gives Collapsed instead of an exception.
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        throw new InvalidOperationException("parameter is not of type string.");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Value is not of type OSDType.");
                }                
            }
            else
            {
                throw new InvalidOperationException("Target type is not of type visibility.");
            }
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: any two-way binding that uses this converter throws when it writes
            // back.
            throw new NotSupportedException();
        }
    }
}
