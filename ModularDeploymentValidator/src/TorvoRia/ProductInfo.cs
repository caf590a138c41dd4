using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Diagnostics;
using Torritix.Obviria.FrameworkCore.Storage;

namespace TorvoRia
{
    /// <summary>
    /// Provides static methods that give information about a product.
    /// </summary>
    public static class ProductInfo
    {
        #region Public Methods

        /// <summary>
        /// Gets the product code of the MSI package that has the specified upgrade code value.
        /// </summary>
        /// <param name="localMachineUpgradeCode">The upgrade code value of the MSI pakcage.</param>
        /// <returns>The product code of the MSI package.</returns>          
        [ExcludeFromCodeCoverage]
        public static string GetMsiLocalMachineProductCode(string localMachineUpgradeCode)
        {
            // This path is used only to test whether the key exists; the key is then reopened
            // under LocalMachine, so both paths must stay the same.
            string registry = $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\{localMachineUpgradeCode}";

            if (Registry.KeyExists(registry))
            {
                using (var upgradeCodeKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\" + localMachineUpgradeCode))
                {
                    if (upgradeCodeKey != null)
                    {
                        // Returns the first value name that is 32 characters long; if none is
                        // found, the method returns an empty string.
                        foreach (var key in upgradeCodeKey.GetValueNames())
                        {
                            if (key.Length == 32) // Product Code values are 32 characters long.
                            {
                                return UpgradeCodeToGuid(key);
                            }
                        }
                    }
                }
            }
            // An empty string, never null, means the key or a matching value was not found.
            return String.Empty;
        }       

        /// <summary>
        /// Determines whether the specified product is installed from the given root.
        /// </summary>
        /// <param name="root">The hive root of registry.</param>
        /// <param name="guid">The GUID value of the product.</param>
        /// <returns><b>True</b> if the product is installed; <b>false</b> otherwise.</returns>        
        [ExcludeFromCodeCoverage]
        public static bool IsInstalled(string root, string guid)
        {
            // Null or empty input returns false without querying the registry.
            if (String.IsNullOrEmpty(root) || String.IsNullOrEmpty(guid))
            {
                return false;
            }

            bool isInstalled = Registry.KeyExists($@"{root}\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{guid}");

            if (!isInstalled)
            {
                // Check 32-bit version on 64-bit OS.
                isInstalled = Registry.KeyExists($@"{root}\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{guid}");
            }

            return isInstalled;
        }

        /// <summary>
        /// Gets the installed version of the specified product.
        /// </summary>
        /// <param name="root">The hive root of registry.</param>
        /// <param name="guid">The GUID value of the product.</param>
        /// <returns>Installed version of the product.</returns>
        [ExcludeFromCodeCoverage]
        public static string GetDisplayVersion(string root, string guid)
        {
            return GetProductInfoValue(root, guid, "DisplayVersion");
        }

        /// <summary>
        /// Gets the installed date of the specified product.
        /// </summary>
        /// <param name="root">The hive root of registry.</param>
        /// <param name="guid">The GUID value of the product.</param>
        /// <returns>Installed date of the product.</returns>
        [ExcludeFromCodeCoverage]
        public static DateTime GetInstallDate(string root, string guid)
        {
            // Relies on InstallLocation: if it is empty or the directory is missing, the call can
            // throw, and the catch returns DateTime.MinValue instead.
            var installDir = GetInstallLocation(root, guid);

            try
            {
                // Get the creation date for the directory
                return Directory.GetCreationTime(installDir);
            }
            catch (Exception)
            {
                // DateTime.MinValue is the sentinel for no usable date.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the installed location of the specified product.
        /// </summary>
        /// <param name="root">The hive root of registry.</param>
        /// <param name="guid">The GUID value of the product.</param>
        /// <returns>Installed location of the product.</returns>
        [ExcludeFromCodeCoverage]
        public static string GetInstallLocation(string root, string guid)
        {
            return GetProductInfoValue(root, guid, "InstallLocation");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the installed information of the specified product.
        /// </summary>
        /// <param name="root">The hive root of registry.</param>
        /// <param name="guid">The GUID value of the product.</param>
        /// <param name="key">The key to the installed information.</param>
        /// <returns>Value of the key from the given product.</returns>
        [ExcludeFromCodeCoverage]
        private static string GetProductInfoValue(string root, string guid, string key)
        {
            if (string.IsNullOrEmpty(root) || String.IsNullOrEmpty(guid) || String.IsNullOrEmpty(key))
            {
                return String.Empty;
            }

            // The native path is tried first and the WOW6432Node path is used only when that value
            // is null or empty.
            object retVal = Registry.GetValue($@"{root}\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{guid}\{key}", string.Empty);
            // The cast throws InvalidCastException when the stored value is not a string, for
            // example a DWORD.
            if (string.IsNullOrEmpty((string)retVal))
            {
                // Check 32-bit version on 64-bit OS.
                retVal = Registry.GetValue($@"{root}\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{guid}\{key}", string.Empty);
            }

            // Can return null when neither path has the value.
            return (string)retVal;
        }

        /// <summary>
        /// Converts the given upgrade code value to a GUID value.
        /// </summary>
        /// <param name="code">The upgrade code of the MSI package.</param>
        /// <returns>GUID value of the MSI package.</returns>
        /// <exception cref="ArgumentException"/>
        private static string UpgradeCodeToGuid(string code)
        {
            // The segment lengths add up to 32; each segment is reversed, so the hex digits of the
            // 8-4-4 groups are flipped and each later byte has its two hex digits swapped. For
            // example, "ABCDEFGH" becomes "HGFEDCBA", and "12" becomes "21".
            int[] format = new[] { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
            if (String.IsNullOrEmpty(code) || code.Length != 32)
            {
                throw new ArgumentException("Invalid code length: " + code);
            }
            StringBuilder builder = new StringBuilder();
            int index = 0;
            foreach (int len in format)
            {
                builder.Append(code.Substring(index, len).Reverse().ToArray());
                index += len;
            }
            // Guid parsing throws FormatException on non-hex characters; "B" formats the result in
            // braces.
            return new Guid(builder.ToString()).ToString("B");
        }

        #endregion
    }
}
