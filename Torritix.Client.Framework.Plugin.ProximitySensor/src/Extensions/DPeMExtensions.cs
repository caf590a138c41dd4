using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    [ExcludeFromCodeCoverage]
    internal sealed class DPeMExtensions
    {
        #region logger

        /// <summary>
        /// The Logger object
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DPeMExtensions));

        #endregion logger

        #region Constants

        /// <summary>
        /// The registry location of DPeM installed.
        /// </summary>
        private const string _DPemRegistryLocation = @"SOFTWARE\Torritix\Torritix Peripheral Manager";

        /// <summary>
        /// The MIN DPeM version number that supports DO co-existence with Presence Detection.
        /// </summary>
        private const string _DPemCurrentVersionNumber = "1.4.2";

        #endregion Constants

        #region Methods

        /// <summary>
        /// Checks if Torritix Peripheral Manager is installed with DO coexistence support.
        /// </summary>
        /// <returns>Returns true if Torritix Peripheral Manager is installed on the device and supports coexistence feature with DO, else returns false.</returns>
        internal static bool IsDPeMInstalled()
        {
            // Any exception from the registry read or the version comparison is logged and ends in
            // false, so a caller cannot tell a failure apart from "not installed".
            try
            {
                var dPeMValue = GetDPeMValues("Version");
                var dPeMInstallPath = GetDPeMValues("InstallPath");
                // Both Version and InstallPath must be present. A key that holds only one of them
                // counts as not installed.
                if (dPeMValue != null && dPeMInstallPath != null)
                {
                    // The comparison returns 0 or -1 when the installed version is at least the
                    // minimum. For example, "1.4.2" against "1.10.0" gives -1 because 4 < 10, so
                    // the check passes.
                    if (VersionComparison(_DPemCurrentVersionNumber, dPeMValue.ToString()) <= 0)
                    {
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - DPeM version {dPeMValue} installed at {dPeMInstallPath} supports DO coexistence for Presence Detection via external sensor");
                        return true;
                    }
                    else if (VersionComparison(_DPemCurrentVersionNumber, dPeMValue.ToString()) > 0)
                    {
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - DPeM version {dPeMValue} installed at {dPeMInstallPath} does not support DO coexistence for Presence Detection via external sensor");
                        return false;
                    }
                }
                else
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - DPeM is not installed on the device.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in IsDPeMInstalled() method.", ex);
            }
            return false;
        }

        /// <summary>
        /// Get the registry values of Torritix Peripheral Manager
        /// </summary>
        /// <returns>Returns the registry value of the registry key passed. Returns null if no value is available</returns>
        internal static object GetDPeMValues(string keyName)
        {
            try
            {
                // The key is opened read-only, as it is only read.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_DPemRegistryLocation, false))
                {
                    if (key == null)
                    {
                        return null;
                    }
                    else
                    {
                        object value = key.GetValue(keyName);
                        if (value != null)
                        {
                            _Logger.Debug($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Return value for Key {keyName}: {value}");
                            return value;
                        }
                        else
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No value is available for Key {keyName}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in GetDPeMValues() method.", ex);
            }
            return null;
        }

        /// <summary>
        /// Compares the current version and new version.
        /// </summary>
        /// <param name="currentVersion">Current Version.</param>
        /// <param name="newVersion">New Version.</param>
        /// <returns>returns 0 if both the versions are same, -1 if currentVersion &lt; newVersion and 1 if currentVersion &gt; newVersion.</returns>
        private static int VersionComparison(string currentVersion, string newVersion)
        {
            // This compares the versions numerically, part by part, where each part is a run of
            // digits up to the next '.'. A missing part counts as 0, so "1.4" equals "1.4.0".
            int currNum = 0, newNum = 0;

            for (int i = 0, j = 0; i < currentVersion.Length || j < newVersion.Length;)
            {
                while (i < currentVersion.Length && currentVersion[i] != '.')
                {
                    // There is no check that the character is a digit. A character such as 'b'
                    // adds (c - '0') into the number, and a very long part overflows int silently.
                    currNum = currNum * 10 + (currentVersion[i] - '0');
                    i++;
                }
                while (j < newVersion.Length && newVersion[j] != '.')
                {
                    newNum = newNum * 10 + (newVersion[j] - '0');
                    j++;
                }
                if (currNum > newNum)
                {
                    return 1;
                }
                if (newNum > currNum)
                {
                    return -1;
                }
                // These steps reset the part accumulators and step past the '.'. An index past the
                // end still fails the loop bounds, so the shorter string simply contributes zeros.
                currNum = newNum = 0;
                i++;
                j++;
            }
            return 0;
        }

        #endregion Methods
    }
}
