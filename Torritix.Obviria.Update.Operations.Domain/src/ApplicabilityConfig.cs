/*
 * Builds LegacyDcuConfig parameter objects for PDK, ISV and mandatory-update analysis from an
 * application name, a proxy and caller parameters. Each public method first copies its inputs into
 * static fields through Initialize, and then a private builder reads those fields, so the builders
 * depend on that order and all calls share one set of fields. The full builders fill the analyzer
 * fields and may fetch a precedence catalog. The caching builder fills only the four fields
 * ApplicabilityCache compares, without that fetch. Catalog type, precedence flags and install
 * delay are derived from the application name and service settings.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torritix.Obviria.Update.Operations.Domain
{
    public class ApplicabilityConfig
    {
        private static string _appName;
        private static ProxyInfo _proxy;
        private static LegacyDcuConfigParameters _parameters;
        /// <summary>
        /// Only ever assigned from itself in Initialize, so it keeps the default token.
        /// </summary>
        private static CancellationToken _cancellationToken;

        private const string DuApplicationIdentifier = "Torritix Update";
        private const string CyberelApplicationIdentifer = "Cyberel Update";
        private const string TorritixPrecisionOptimizerIdentifier = "DPO";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApplicabilityConfig));

        /// <summary>
        /// Returns the LegacyDcuConfig for PDK catalog type
        /// </summary>
        public static LegacyDcuConfig GetPdkUpdateConfig
            (string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            // Passing the field back in leaves the token unchanged; only the other three values
            // are replaced.
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeUpdateConfig(ClientCatalogType.Pdk);
        }

        /// <summary>
        /// Returns the LegacyDcuConfig for ISV catalog type
        /// </summary>
        public static LegacyDcuConfig GetIsvUpdateConfig
            (string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeUpdateConfig(ClientCatalogType.Isv);
        }

        /// <summary>
        /// Returns the LegacyDcuConfig for PDK catalog type.
        /// Tailored for caching only
        /// </summary>
        public static LegacyDcuConfig GetCachingRelatedPdkUpdateConfig
            (string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeCachingRelatedUpdateConfig(ClientCatalogType.Pdk);
        }

        /// <summary>
        /// Returns the LegacyDcuConfig for ISV catalog type.
        /// Tailored for caching only
        /// </summary>
        public static LegacyDcuConfig GetCachingRelatedIsvUpdateConfig
            (string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeCachingRelatedUpdateConfig(ClientCatalogType.Isv);
        }

        /// <summary>
        /// Returns the LegacyDcuConfig for Mandatory Updates
        /// </summary>
        public static LegacyDcuConfig GetMandatoryUpdatesConfig
            (string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeMandatoryUpdateConfig();
        }

        /// <summary>
        /// Exact, case-sensitive match against DuApplicationIdentifier; it turns on the hidden list
        /// and the install delay.
        /// </summary>
        private static bool IsTorritixUpdate => _appName == DuApplicationIdentifier;

        /// <summary>
        /// Overwrites the static fields shared by all builders; each public method calls it first
        /// so that its builder reads that call's inputs.
        /// </summary>
        private static void Initialize(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters,
            CancellationToken cancellationToken)
        {
            _appName = appName;
            _proxy = proxy;
            _parameters = parameters;
            _cancellationToken = cancellationToken;
        }

        private static LegacyDcuConfig InitializeUpdateConfig(ClientCatalogType catalogType)
        {
            // The precedence catalog is fetched only for a non-custom PDK catalog, and ISV or
            // custom PDK get an empty path; the fetch uses the results, proxy and token stored by
            // Initialize.
            var updatesAnalyzerParams = new LegacyDcuConfig
            {
                CatalogType = GetCatalogType(catalogType),
                InventoryFilePath = _parameters.InventoryFilePath,
                SingleUpdateId = _parameters.ForceUpdateReleaseId,
                IsCustomListsIgnored = _parameters.IsCustomListsIgnored,
                IgnoredComponentIds = GetIgnoredComponents(),
                InstallDelayInDays = GetInstallDelay(),
                PrecedenceFlags = SetPrecendenceCapabilities(catalogType),
                PrecedenceCatalogFilePath = catalogType == ClientCatalogType.Pdk && !IsCustomPdkCatalog(catalogType)
                    ? CatalogDomain.GetPrecedenceCatalog(_parameters.Results, _appName, _proxy, _cancellationToken)
                    : string.Empty,
                BaseLocationUri = _parameters.BaseLocationUri,
                SelectedCatalog = _parameters.SelectedCatalog,
                Results = _parameters.Results
            };

            return updatesAnalyzerParams;
        }

        /// <summary>
        /// Sets exactly the fields IsLegacyDcuConfigDirty compares, through the same helpers
        /// InitializeUpdateConfig uses, and does no precedence catalog fetch.
        /// </summary>
        private static LegacyDcuConfig InitializeCachingRelatedUpdateConfig(ClientCatalogType catalogType)
        {
            var updatesAnalyzerParams = new LegacyDcuConfig
            {
                PrecedenceFlags = SetPrecendenceCapabilities(catalogType),

                CatalogType = GetCatalogType(catalogType),
                InstallDelayInDays = GetInstallDelay(),
                SingleUpdateId = _parameters.ForceUpdateReleaseId
            };

            return updatesAnalyzerParams;
        }


        /// <summary>
        /// Leaves catalog type, precedence flags and delay at their defaults, and always fetches
        /// the precedence catalog.
        /// </summary>
        private static LegacyDcuConfig InitializeMandatoryUpdateConfig()
        {
            var updatesAnalyzerParams = new LegacyDcuConfig
            {
                InventoryFilePath = _parameters.InventoryFilePath,
                PrecedenceCatalogFilePath = CatalogDomain.GetPrecedenceCatalog(_parameters.Results, _appName, _proxy, _cancellationToken),
                BaseLocationUri = _parameters.BaseLocationUri,
                Results = _parameters.Results
            };

            return updatesAnalyzerParams;
        }

        /// <summary>
        /// Isv maps to Isv, and Pdk becomes CustomPdk when the catalog registry setting is custom;
        /// any other value comes back unchanged, because IsCustomPdkCatalog is false for it.
        /// </summary>
        private static ClientCatalogType GetCatalogType(ClientCatalogType catalogType)
        {
            if (catalogType != ClientCatalogType.Isv)
            {
                return IsCustomPdkCatalog(catalogType) ? ClientCatalogType.CustomPdk : catalogType;
            }

            return ClientCatalogType.Isv;
        }

        /// <summary>
        /// Returns if the PDK is a custom PDK.
        /// Only valid in case of PDK.
        /// </summary>
        public static bool IsCustomPdkCatalog(ClientCatalogType catalogType)
        {
            // False for any type other than Pdk, whatever the registry setting says.
            return catalogType == ClientCatalogType.Pdk &&
                   CatalogDomain.IsCatalogRegistrySettingCustom;
        }


        private static PrecedenceFlags SetPrecendenceCapabilities(ClientCatalogType catalogType)
        {
            // Isv returns before the application check, so Hiddenlist never applies to it.
            if (catalogType == ClientCatalogType.Isv)
            {
                return PrecedenceFlags.Ignore;
            }

            var precedenceFlags = PrecedenceFlags.Blocklist | PrecedenceFlags.Greenlist;

            //Hidden policy is applicable for PDK only
            if (IsTorritixUpdate)
            {
                precedenceFlags |= PrecedenceFlags.Hiddenlist;
            }

            return precedenceFlags;
        }

        private static List<string> GetIgnoredComponents()
        {
            var ignoredComponents = IgnoreList.IsvLocks;
            // A null or empty lock list yields an empty list rather than null, so callers always
            // get a list.
            if (ignoredComponents == null || !ignoredComponents.Any())
            {
                return new List<string>();
            }

            return ignoredComponents.Select(isvLock => isvLock.Id).ToList();
        }

        /// <summary>
        /// With the default cadence of 7 the default delay is 2 * 7 + 6 = 20 days. Applications
        /// other than DuApplicationIdentifier always get 0. Otherwise the setting only chooses
        /// between 0 and 20: a stored -1 is first replaced by AssignInstallDelay's choice, then 0
        /// stays 0 and any other value, such as 5, yields 20.
        /// </summary>
        private static int GetInstallDelay(int catalogCadence = 7)
        {
            // - delayed updates : we always check for updates, but only recommend if they have been released long enough.
            // - alpha testing channel : some clients bypass the delay, and get updates recommended even when they are brand new.

            var defaultDelay = 2 * catalogCadence + 6;

            if (!IsTorritixUpdate)
            {
                return 0;
            }

            // -1 marks that no delay has been chosen yet.
            var installDelay = (int) ServiceCfg.Settings.InstallDelayInDays;
            if (installDelay == -1)
            {
                installDelay = AssignInstallDelay(defaultDelay);
            }

            return (installDelay == 0) ? 0 : defaultDelay;
        }

        /// <summary>
        /// DateTime.Now.Millisecond runs from 0 to 999, so % 100 gives 0 to 99, and the 15 values
        /// from 40 to 54 get the delay. For example, millisecond 547 gives 47 and 20 days, while
        /// 812 gives 12 and 0 days.
        /// </summary>
        private static int AssignInstallDelay(int defaultDelay)
        {
            //spreads the clients over 100 buckets
            var delayDecisionValue = (DateTime.Now.Millisecond%100);

            //buckets 40 to 54 get the default delay, all others get none
            var finalDelay = (delayDecisionValue >= 40 && delayDecisionValue <= 54) ? defaultDelay : 0;
            // Stores the choice in the same setting GetInstallDelay checks for -1.
            ServiceCfg.Settings.InstallDelayInDays = (ConfigValue<int>) finalDelay;

            return finalDelay;
        }

    }
}
