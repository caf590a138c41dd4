using System;
using Microsoft.Win32;

namespace LorveVan
{
    /// <summary>
    /// Reads and writes the product's registry values; a missing key or value gives the default.
    /// </summary>
    public static class RegistryHelper
    {
        public static string GetRegKeyString(this RegistryKey key, string name, string defaultValue)
        {
            return key?.GetValue(name, defaultValue)?.ToString() ?? defaultValue;
        }

        public static void SetRegKeyString(this RegistryKey key, string name, string value)
        {
            key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        public static long GetRegKeyLong(RegistryKey key, string name, long defaultValue = 0)
        {
            return Convert.ToInt64(key?.GetValue(name, defaultValue) ?? defaultValue);
        }

        public static void SetRegKeyLong(RegistryKey key, string name, long value)
        {
            key.SetValue(name, value, RegistryValueKind.QWord);
        }

        /// <summary>
        /// A DWORD flag: any value but 0 is true.
        /// </summary>
        public static bool GetRegKeyBoolean(RegistryKey key, string name, bool defaultValue = false)
        {
            object value = key?.GetValue(name);
            return value == null ? defaultValue : Convert.ToInt32(value) != 0;
        }

        public static void SetRegKeyBoolean(RegistryKey key, string name, bool value)
        {
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }
    }
}
