/*
 * Exposes battery data and the performance discharge mode as named internal settings of the
 * plugin. When the class is first initialized, a fixed list of eight setting descriptions is
 * filtered once into ItemArray. The EPPID entry is kept only if the controller returns a non-empty
 * EPPID, the performance discharge entry only if BIOS reports support on both platform and
 * battery, and the other six only if a first BMU read is non-empty. Each kept item routes reads
 * through GetBatteryItem and writes through SetBatteryItem by setting name, and a single static
 * BatteryController serves all of them. Only the performance discharge setting can be written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// Implements the plugin settings to interact with the battery,
    /// performance discharge capability and other capabilities.
    /// </summary>
    /// ------------------------------------------------------------------------
    internal sealed class ProxySettings
    {
        #region Members

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProxySettings));
        /// <summary>
        /// battery controller to invoke BIOS calls
        /// </summary>
        private static BatteryController batteryController = new BatteryController();
        /// <summary>
        /// Setting name for a extended performance discharge support
        /// </summary>
        private const string PDC_SETTING_NAME = "PerformanceDischargeMode";
        /// <summary>
        /// Setting name for the EPPID
        /// </summary>
        private const string EPPID_SETTING_NAME = "EPPID";
        /// <summary>
        /// Setting name for  Batman 3.0 version
        /// </summary>
        private const string BATMAN3_VERSION_SETTING_NAME = "Batman3Version";
        /// <summary>
        /// Setting name for Batman 3.0 table5 data
        /// </summary>
        private const string OLD_TABLE5_DATA_SETTING_NAME = "OldTable5Data";
        /// <summary>
        /// Setting name for Batman 3.0 latest diff tables.
        /// </summary>
        private const string LATEST_DIFF_TABLES_SETTING_NAME = "LatestDiffTables";
        /// <summary>
        /// Setting name for  the last read of Batman 3.0 table 5 data
        /// </summary>
        private const string TABLE5_DATA_SETTING_NAME = "Table5Data";
        /// <summary>
        /// Setting name for the latest read of BMU data
        /// </summary>
        private const string BMU_DATA_SETTING_NAME = "BMUData";
        /// <summary>
        /// Setting name for the latest comparisons of BMU data
        /// </summary>
        private const string BMU_DATA_TABLE_DIFFS_SETTING_NAME = "BMUDataTableDiffs";

        /// <summary>
        /// Declares the capabilities to interact with battery
        /// </summary>
        private static readonly List<ProxySettingItemProperty> _ProxySettingItemProperties =
            new List<ProxySettingItemProperty>
            {
                          new ProxySettingItemProperty
                            {
                                // All eight entries are internal, writable and unlocked; only the
                                // version and performance discharge entries list supported values,
                                // and the rest pass null.
                                SettingName = LATEST_DIFF_TABLES_SETTING_NAME,
                                SupportedValues = null,
                                Description = "Returns latest Diff tables",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = OLD_TABLE5_DATA_SETTING_NAME,
                                SupportedValues = null,
                                Description = "Returns Old Table5 data",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = TABLE5_DATA_SETTING_NAME,
                                SupportedValues = null,
                                Description = "Returns Table5 data",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = BMU_DATA_SETTING_NAME,
                                SupportedValues = null,
                                Description = "Returns raw BMU data",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = BMU_DATA_TABLE_DIFFS_SETTING_NAME,
                                SupportedValues = null,
                                Description = "Returns BMD Data Diffs",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = EPPID_SETTING_NAME,
                                SupportedValues = null,
                                Description = "Returns EPPID",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = BATMAN3_VERSION_SETTING_NAME,
                                SupportedValues = new[] {"1", "2"},
                                Description = "Returns Batman3 Version",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            },
                          new ProxySettingItemProperty
                            {
                                SettingName = PDC_SETTING_NAME,
                                SupportedValues = new[] { Boolean.TrueString, Boolean.FalseString },
                                Description = "Performance Discharge Capability",
                                IsReadOnly = false,
                                IsInternal = true,
                                IsLocked = false
                            }
            };

        /// <summary>
        /// Gets the collection of setting proxies implemented by this plugin.
        /// </summary>
        /// <value>
        /// The item array.
        /// </value>
        public static ProxySettingsItem[] ItemArray { get; } = CreateProxySettingsItemArray();
        #endregion

        #region Implementation
        /// ------------------------------------------------------------------------
        /// <summary>
        /// Create a real setting/proxy name item.
        /// </summary>
        /// <param name="proxySettingItemProperty">name of element from which to create real setting/proxy item</param>
        /// <returns>real setting/proxy item</returns>
        /// ------------------------------------------------------------------------
        private static ProxySettingsItem CreateProxySettingsItem(ProxySettingItemProperty proxySettingItemProperty)
        {
            // The lambdas capture the property object, so each item calls back with its own
            // setting name, and SetBatteryItem and GetBatteryItem then dispatch on that name.
            return new ProxySettingsItem(
                new SettingsName(proxySettingItemProperty.SettingName),
                value => SetBatteryItem(proxySettingItemProperty.SettingName, value),
                () => GetBatteryItem(proxySettingItemProperty.SettingName),
                new SettingsMetadata(proxySettingItemProperty.Description,
                                     proxySettingItemProperty.SupportedValues,
                                     proxySettingItemProperty.IsReadOnly,
                                     proxySettingItemProperty.IsInternal,
                                     proxySettingItemProperty.IsLocked));
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Create real setting/proxy name items.
        /// </summary>
        /// <returns>array of real setting/proxy items</returns>
        /// ------------------------------------------------------------------------
        private static ProxySettingsItem[] CreateProxySettingsItemArray()
        {
            // This runs from the static initializer of ItemArray. Static field initializers run in
            // declaration order, and batteryController and _ProxySettingItemProperties are
            // declared above ItemArray, so both are already set here. Moving ItemArray above them
            // would leave them null at this point.
            Battery.ConfigurePersistentSettingsFile();

            // The BMU data is read once and gates the six entries handled by the default case; the
            // EPPID and performance discharge entries are checked separately.
            string latestBMUData = batteryController.GetBMUData();

            var proxySettingItems = new List<ProxySettingsItem>();
            foreach (var proxySettingItemProperty in
                _ProxySettingItemProperties)
            {
                string settingName = proxySettingItemProperty.SettingName;
                switch (settingName)
                {
                    case EPPID_SETTING_NAME:
                        // An empty EPPID leaves the setting out of ItemArray entirely rather than
                        // exposing it with an empty value.
                        if (batteryController.GetEPPID() != String.Empty)
                        {
                            proxySettingItems.Add(
                                CreateProxySettingsItem(
                                    proxySettingItemProperty));
                        }
                        break;
                    case PDC_SETTING_NAME:
                        // The capability word starts at zero, and the BIOS call fills it through
                        // ref.
                        uint performanceDischargeCapability = 0;
                        BiosIntfStatus result =
                           BiosIntfWrapper.GetPerformanceDischargeCapabilityStatus(
                                ref performanceDischargeCapability);

                        // A BIOS status other than Success is logged at Info level and the setting
                        // is left out; the break leaves the switch, not the loop, so the remaining
                        // entries are still processed.
                        if (result != BiosIntfStatus.Success)
                        {
                            _Logger.Info(
                                    "CreateProxySettingsItemArray: PerformanceDischargeCapability isn't supported. " +
                                    result);
                            break;
                        }

                        // The capability object is built from the BIOS word and supplies the
                        // platform, battery and enabled flags used here and in GetBatteryItem.
                        PerformanceDischargeCapability pdc = new PerformanceDischargeCapability(performanceDischargeCapability);
                        // The setting is exposed only when both the platform and battery flags
                        // report support; if either is missing, it is left out with an error log.
                        if (pdc.IsPlatformSupported && pdc.IsBatterySupported)
                            {
                                proxySettingItems.Add(
                                    CreateProxySettingsItem(
                                        proxySettingItemProperty));
                            }
                            else
                            {
                                _Logger.Error(
                                    $@"{System.Reflection.MethodBase.GetCurrentMethod().Name}: PerformanceDischargeCapabilityStatus is not supported. Platform: {pdc.IsPlatformSupported}. Battery: {pdc.IsBatterySupported}");
                            }
                        break;
                    default:
                        // Because ItemArray is built once, the set of exposed settings reflects
                        // the state at first use and does not change if BMU data appears later.
                        if (latestBMUData != String.Empty)
                        {
                            proxySettingItems.Add(
                                CreateProxySettingsItem(
                                    proxySettingItemProperty));
                        }
                        break;
                }
            }

            // The array keeps the order of _ProxySettingItemProperties, minus the entries that
            // were left out.
            return proxySettingItems.ToArray();
        }

        /// ------------------------------------------------------------------------
        /// <summary>
        /// Sets the performance discharge mode in BIOS.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="value">Value to be set.</param>
        /// <returns>result of the operation</returns>
        /// ------------------------------------------------------------------------
        private static Result SetBatteryItem(string itemName, object value)
        {
            // Only the performance discharge name is handled, matched exactly and
            // case-sensitively.
            if (itemName == PDC_SETTING_NAME)
            {
                // Convert.ToBoolean accepts the supported values True and False, and a null value
                // converts to false and disables the mode; a string it cannot parse, such as yes,
                // throws FormatException from here.
                bool shouldEnable = Convert.ToBoolean(value);
                // The BIOS call takes 1 to enable the mode and 0 to disable it.
                uint isEnable = (shouldEnable ? 1U : 0U);
                BiosIntfStatus result = BiosIntfWrapper.SetPerformanceDischargeMode(
                        isEnable);

                if (result != BiosIntfStatus.Success)
                {
                    _Logger.Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: PerformanceDischargeCapability has failed. {result}");
                    // The BIOS status is logged, but the caller receives only a generic
                    // CouldNotChangeValue failure.
                    return SettingsChangeResult.Fail(FailCode.CouldNotChangeValue,
                        new DisplayableValue<string>("Performance discharge capability cannot set"));
                }
                return SettingsChangeResult.Success();
            }

            // Every other item is wired to this method too, so writing any of them returns a
            // NotImplemented failure and changes nothing.
            return SettingsChangeResult.Fail(FailCode.NotImplemented,
                      new DisplayableValue<string>("Not implemented"));
        }

        [ExcludeFromCodeCoverage]
        private static object GetBatteryItem(string itemName)
        {
            // The persistent settings file is configured on every read, not only at start-up,
            // before the controller is queried.
            Battery.ConfigurePersistentSettingsFile();

            switch (itemName)
            {
                case LATEST_DIFF_TABLES_SETTING_NAME:
                    // Each of these reads calls the shared controller at read time; this class
                    // caches none of the results.
                    return batteryController.GetLatestDiffTables();
                case OLD_TABLE5_DATA_SETTING_NAME:
                    return batteryController.GetOldTable5Data();
                case TABLE5_DATA_SETTING_NAME:
                    return batteryController.GetTable5Data();
                case BMU_DATA_SETTING_NAME:
                    return batteryController.GetBMUData();
                case BMU_DATA_TABLE_DIFFS_SETTING_NAME:
                    return batteryController.GetBMUDataTableDiffs();
                case EPPID_SETTING_NAME:
                    return batteryController.GetEPPID();
                case BATMAN3_VERSION_SETTING_NAME:
                    return batteryController.GetBatman3Version();
                case PDC_SETTING_NAME:
                    // The capability is read from BIOS again on each get rather than taken from
                    // the check made when ItemArray was built.
                    uint capabilities = 0;
                    BiosIntfStatus result =
                         BiosIntfWrapper.GetPerformanceDischargeCapabilityStatus(ref capabilities);

                    if (result != BiosIntfStatus.Success)
                    {
                            _Logger.Error(
                                $"{System.Reflection.MethodBase.GetCurrentMethod().Name}: GetPerformanceDischargeCapabilityStatus has failed. {result}.");
                        // Read failures return false, the same value as a disabled mode, so
                        // callers see no difference between a failure, no support and off.
                        return false;
                    }

                    PerformanceDischargeCapability pdc = new PerformanceDischargeCapability(capabilities);
                    if (!pdc.IsPlatformSupported || !pdc.IsBatterySupported)
                    {
                        _Logger.Error($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: PerformanceDischargeCapabilityStatus is not supported. Platform: {pdc.IsPlatformSupported}. Battery: {pdc.IsBatterySupported}");
                        return false;
                    }

                    // The enabled state from the BIOS value is returned only when both support
                    // flags are set.
                    return pdc.IsEnabled;
                default:
                    // An unknown name gets a failure Result object back as the setting value
                    // rather than an exception.
                    return SettingsChangeResult.Fail(FailCode.NotImplemented,
                              new DisplayableValue<string>("Not implemented"));
            }
        }
        #endregion
    }
}
