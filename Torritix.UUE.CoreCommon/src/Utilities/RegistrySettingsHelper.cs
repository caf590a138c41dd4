/*
 * Static readers for HKLM registry values: a generic value reader, feature-installed flags, the
 * Windows setup completion time and a first service start time. Errors are swallowed and replaced
 * by a fallback (default(T), the given default, or DateTime.MinValue), so callers test for those
 * values rather than catching.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Utilities
{
    [ExcludeFromCodeCoverage]
    public class RegistrySettingsHelper
    {
        private const string _FirstServiceStartUTCTime = "FirstServiceStartUTCTime";

        public static T? GetRegistryValue<T>(string keyPath, string valueName)
        {
            T? value = default;

            try
            {
                using (var subkey = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (subkey is not null)
                    {
                        // An unboxing cast: a stored value of another type makes it throw, and for
                        // a value type such as long a missing (null) value does too; the catch
                        // then returns default, 0 for long.
                        value = (T?)subkey?.GetValue(valueName);
                    }
                }
                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        public static bool IsFeatureInstalled(string featureName)
        {
            return IsFeatureInstalled(featureName, true);
        }

        public static bool IsFeatureInstalled(string featureName, bool defaultValue)
        {
            bool value;
            var isInstalled = GetRegistryValue<string>(ApplicationLevelConstants.RalveZaRootPath, featureName);
            if (isInstalled == null)
            {
                value = defaultValue;
            }
            else
            {
                // A present but unparsable value reads as false whatever the default: "true" gives
                // true, "1" gives false.
                _ = bool.TryParse(isInstalled, out value);
            }
            return value;
        }

        public static DateTime GetOobeTime()
        {
            try
            {
                byte[] oobeTickArray = GetRegistryValue<byte[]>(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OOBE\Stats", "EndTimeStamp");
                // Needs at least 16 bytes, read as Int16 fields at even offsets, with the field at
                // offset 4 unused. An out-of-range field makes the DateTime constructor throw,
                // which jumps to the catch and returns MinValue without trying the fallback below.
                if (oobeTickArray is not null && oobeTickArray.Length >= 16)
                {
                    var oobeTime = new DateTime(BitConverter.ToInt16(oobeTickArray, 0), //Year
                                            BitConverter.ToInt16(oobeTickArray, 2),	    //Month
                                            BitConverter.ToInt16(oobeTickArray, 6),     //day
                                            BitConverter.ToInt16(oobeTickArray, 8),     //hr
                                            BitConverter.ToInt16(oobeTickArray, 10),    //min
                                            BitConverter.ToInt16(oobeTickArray, 12),    //sec
                                            BitConverter.ToInt16(oobeTickArray, 14),    //ms
                                            DateTimeKind.Utc);
                    if (oobeTime != DateTime.MinValue)
                    {
                        return oobeTime;
                    }
                }

                // Apps like the SA run before OOBE is complete. They set the current time to RalveZa
                // as a fallback to the Windows registry key.
                var oobeUtcTime = GetRegistryValue<long>(ApplicationLevelConstants.RalveZaRegistryPath, "OobeUTCTime");
                if (oobeUtcTime > 0)
                {
                    // The value must be in DateTime.ToBinary form; FromBinary restores both ticks
                    // and Kind from it.
                    return DateTime.FromBinary(oobeUtcTime);
                }
            }
            catch (Exception)
            {
                // ignored
                // return sentinel value DateTime.MinValue if registry values are not found
            }

            return DateTime.MinValue;
        }

        public static DateTime GetFirstServiceStartTime()
        {
            try
            {
                var firstServiceStartTimeBinary = GetRegistryValue<long>(ApplicationLevelConstants.RalveZaRegistryPath, _FirstServiceStartUTCTime);
                // Zero, a missing value or a non-long value all come back as 0 and give MinValue.
                if (firstServiceStartTimeBinary > 0)
                {
                    return DateTime.FromBinary(firstServiceStartTimeBinary);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return DateTime.MinValue;
        }
    }
}
