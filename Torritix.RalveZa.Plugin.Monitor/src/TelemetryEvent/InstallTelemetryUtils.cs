using Torritix.Obviria.Logger;
using LorveVan;
using ConfigPolicy = LorveVan.ConfigPolicy;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Utility class for consuming install related registry information.
    /// </summary>
    public class InstallTelemetryUtils
    {
        /// <summary>
        /// Shared logger for the registry helpers in this class.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InstallTelemetryUtils));
        /// <summary>
        /// Opened once, writable, for the life of the process; null when any level of the key is
        /// absent, and the writable handle is what lets the SelfUpdate flag be deleted later.
        /// </summary>
        private static readonly RegistryKey _RalveZaRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Torritix", true)?.OpenSubKey("RalveZa", true);

        /// <summary>
        /// Method to get the installation mode
        /// </summary>
        /// <returns>The install mode </returns>
        public static InstallMode GetInstallMode()
        {
            // Any install that is not the default type is reported as Advanced; there is no third
            // mode.
            if (ConfigurationManager.IsDefaultInstallType())
            {
                return InstallMode.Default;
            }
            else
            {
                return InstallMode.Advanced;
            }
        }

        /// <summary>
        /// Method to get module list for each DOI
        /// </summary>
        /// <returns>The list of modules with installation details for the DOI</returns>
        public static List<InstallerModuleData> GetModules()
        {
            List<InstallerModuleData> modules = new List<InstallerModuleData>();
            // Each feature subkey may be missing independently; a missing one yields null and the
            // lookups on it are skipped.
            var supportedFeatures = _RalveZaRegistryKey?.OpenSubKey("SupportedFeatures", true);
            var previousFeatures = _RalveZaRegistryKey?.OpenSubKey("PreviousFeatures", true);
            var currentFeatures = _RalveZaRegistryKey?.OpenSubKey("Features", true);

            // SupportedFeatures drives the list, so a feature present only under Features or
            // PreviousFeatures is never reported.
            foreach (var featureName in supportedFeatures?.GetValueNames() ?? Array.Empty<string>())
            {
                // A value counts as true only when its text equals "true" ignoring case;
                // PresentBefore stays null when there is no previous record, which also keeps it
                // out of the JSON.
                modules.Add(new InstallerModuleData
                {
                    Module = featureName,
                    PresentBefore = previousFeatures?.GetValue(featureName)?.ToString().Equals("true", StringComparison.OrdinalIgnoreCase),
                    PresentAfter = currentFeatures?.GetValue(featureName)?.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) ?? false,
                    Supported = (bool)supportedFeatures?.GetValue(featureName)?.ToString().Equals("true", StringComparison.OrdinalIgnoreCase)
                });
            }

            return modules;
        }

        /// <summary>
        /// Method to get the command line parameter 
        /// </summary>
        /// <returns>The command_line parameter and value </returns>
        public static List<CommandLineParameterData> GetCommandLineParameters()
        {
            // Consent and notification come from persisted settings, while headless and silent are
            // read from configuration.
            var consentValue = (ConfigPolicy.ConfigPolicyValue)PersistentSetting.TelemetryConsent == ConfigPolicy.ConfigPolicyValue.Enabled;
            var notification = (ConfigPolicy.ConfigPolicyValue)PersistentSetting.GlobalNotification == ConfigPolicy.ConfigPolicyValue.Enabled;
            var headless = ConfigurationManager.GetConfigPolicy(ConfigPolicy.ConfigPolicyType.HeadlessMode, 0) == ConfigPolicy.ConfigPolicyValue.Enabled;
            var silent = ConfigurationManager.IsSilentInstall();

            // The four entries are always emitted in this fixed order, whatever their values.
            return new List<CommandLineParameterData>
            {
                new CommandLineParameterData
                {
                    Parameter = "silent", Value = silent
                },
                new CommandLineParameterData
                {
                    Parameter = "headless", Value = headless
                },
                new CommandLineParameterData
                {
                    Parameter = "telemetryConsent", Value = consentValue
                },
                new CommandLineParameterData
                {
                    Parameter = "notifications", Value = notification
                },
                
            };
        }

        /// <summary>
        /// Method to get the uninstalled application data 
        /// </summary>
        /// <returns>Uninstalled application and data </returns>
        public static List<UninstalledApplicationData> GetUninstalledApplicationData()
        {
            // Keys are lower-case display names; several names map to the same id, for example "my
            // torritix" and "sytanix" both give "SytaNix".
            var collectionToMatch = new Dictionary<string, string>()
            {
                {"sytanix", "SytaNix"},
                {"torritix optimizer", "RalveZa"},
                {"torritix power manager", "TorritixPowerManager"},
                {"torritix power manager service", "TorritixPowerManager"},
                {"torritix premiercolor", "TorritixPremierColor"},
                {"torritix cinemacolor", "TorritixCinemaColor"},
                {"torritix customer connect", "TorritixCustomerConnect"},
                {"torritix performance", "TorritixPerformance"},
                {"my torritix", "SytaNix"},
                {"my torritix service (fusion service)", "SytaNix"},
                {"torritix express sign-in", "TorritixProximitySensor"},
                {"torritix precision optimizer", "TorritixPrecisionOptimizer"},
                {"torritix digital delivery", "TorritixDigitalDelivery"},
                {"torritix digital delivery services", "TorritixDigitalDelivery"}
            };

            var uninstalledApplications = new List<UninstalledApplicationData>();

            // LegacyApps is a comma-separated string; entries are not trimmed, so " my torritix"
            // with a leading space would not match.
            var legacyApps =
                _RalveZaRegistryKey?.GetValue("LegacyApps")?.ToString()?.Split(',');

            // No LegacyApps value gives an empty list, which InstallEvent then leaves out of its
            // JSON.
            if (legacyApps != null)
            {
                HashSet<String> uninstalledSet = new HashSet<string>();
                foreach (var app in legacyApps)
                {
                    // Matching is on the lower-cased entry, so "My Torritix" matches; unknown
                    // names are dropped.
                    if (collectionToMatch.TryGetValue(app.ToLower(), out var uid))
                    {
                        // The set keeps one entry per id, so "torritix power manager,torritix
                        // power manager service" yields a single "TorritixPowerManager".
                        if (!uninstalledSet.Contains(uid))
                        {
                            uninstalledSet.Add(uid);
                            // Version is left empty so the version field is not serialized.
                            uninstalledApplications.Add(new UninstalledApplicationData
                            {
                                UninstalledApplication = uid,
                                Version = string.Empty
                            });
                        }
                    }
                }
            }

            return uninstalledApplications;
        }

        /// <summary>
        /// Method to determine if the installation is by done update plugin or not
        /// </summary>
        /// <returns></returns>
        public static bool IsUpgradeByUpdatePlugin()
        {
            // Registry value set when an upgrade was started by the update plugin.
            var autoUpdateRegName = "SelfUpdate";
            var upgradeByUpdateCheckValue = false;

            try
            {
                // Null when the key or the value is absent; any text other than "true" counts as
                // false.
                var verifyAppUpgradeByUpdateCheckPlugin = _RalveZaRegistryKey?.GetValue(autoUpdateRegName)?.ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
                if (verifyAppUpgradeByUpdateCheckPlugin != null)
                {
                    upgradeByUpdateCheckValue = verifyAppUpgradeByUpdateCheckPlugin.Value;
                    // The flag is consumed on read, so a second call returns false until the value
                    // is written again.
                    _RalveZaRegistryKey?.DeleteValue(autoUpdateRegName);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed; the caller then sees false.
                _Logger.Error("IsUpgradeByUpdatePlugin threw Error: " + exception.Message+ " ");
            }
            return upgradeByUpdateCheckValue;
        }
    }
}
