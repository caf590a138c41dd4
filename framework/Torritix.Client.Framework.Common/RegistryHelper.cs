using Microsoft.Win32;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Registry reads the console pages make (HKEY_LOCAL_MACHINE).
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>Whether the value is set under the key.</summary>
        public static bool RegValueExists(string regKey, string valueName)
        {
            using var key = Registry.LocalMachine.OpenSubKey(regKey);
            return key?.GetValue(valueName) != null;
        }
    }
}
