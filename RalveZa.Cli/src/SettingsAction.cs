/*
 * Reads and writes settings through the ISettings contract, taking names typed at the command line
 * and resolving them into contract names. A name's first segment gets an "I" prefix, and its case
 * is corrected against contract interfaces found in the loaded contract assembly. Lookups first
 * list items by a wildcard pattern and match names without regard to case. If that finds nothing,
 * they fall back to an exact GetItem. SetItemValue converts the incoming text to the stored
 * value's type and then writes it. The Set*Value helpers add checks for particular features on top
 * of it, and ImportItem skips values that are already present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    internal abstract class SettingsAction : BaseAction
    {
        /// <summary>
        ///     Innovation in setting will trigger set property
        /// </summary>
        /// <param name="name">Name of the settings to change</param>
        /// <param name="value">
        ///     The value of the setting with one of support type <seealso cref="SettingsValueType" />
        /// </param>
        [ExcludeFromCodeCoverage]
        private static Result SetValue(SettingsName name, object value)
        {
            // Every contract access in this class goes through InvokeContractMethod with the
            // contract name and method name as strings; the result is cast to the expected type.
            return (Result)InvokeContractMethod("ISettings", "SetValue", name, value);
        }

        /// <summary>
        ///     Changes the metadata.
        /// </summary>
        /// <param name="name">Name of the settings.</param>
        /// <param name="metadata">Metadata settings to be changed.</param>
        [ExcludeFromCodeCoverage]
        private static void SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            InvokeContractMethod("ISettings", "SetMetadata", name, metadata);
        }

        /// <summary>
        ///     Get all item info within a pattern
        /// </summary>
        /// <param name="pattern">
        ///     pattern to filter, it can be something like this:
        ///     "Setting.Name" to get exact match, or "Setting.*" to get all settings
        ///     under that category
        /// </param>
        /// <returns>list of settings item, will be empty list if nothing found</returns>
        [ExcludeFromCodeCoverage]
        private static IReadOnlyList<SettingsItem> GetItemList(string pattern = "*")
        {
            return (IReadOnlyList<SettingsItem>)InvokeContractMethod("ISettings", "GetItemList", pattern);
        }

        /// <summary>
        ///     Gets the item.
        /// </summary>
        /// <param name="settingsName">Name of the settings.</param>
        /// <returns> </returns>
        [ExcludeFromCodeCoverage]
        private static SettingsItem GetItem(string settingsName)
        {
            return (SettingsItem)InvokeContractMethod("ISettings", "GetItem", new SettingsName(settingsName));
        }

        /// <summary>
        ///     Adjust the inputs category related to Profile contract from CLI
        /// </summary>
        /// <returns></returns>
        public IReadOnlyList<string> GetCategoryList()
        {
            // For example, "IPower.Mode" gives the first segment "IPower", and the regex removes a
            // single leading "I" to give "Power". PostProcessForRename then maps that name, and
            // Distinct leaves one entry per category. Items with an empty first segment are
            // skipped.
            return GetItemList().Where(item => !string.IsNullOrEmpty(item.Name.Invariant.ToString().Split('.')[0]))
                                .Select(item => Regex.Replace(item.Name.Invariant.ToString().Split('.')[0], "^I", ""))
                                .Select(CliContractMapping.PostProcessForRename)
                                .Distinct().ToList();
        }
        /// <summary>
        ///     We don't know which category user specified, so we will get all items
        /// </summary>
        /// <returns>All items.</returns>
        public IReadOnlyList<SettingsItem> GetAllItems()
        {
            // The same empty-category filter as GetCategoryList is used, so both methods see the
            // same set of items.
            return GetItemList().Where(item => !string.IsNullOrEmpty(item.Name.Invariant.ToString().Split('.')[0]))
                                .ToList();
        }

        protected SettingsAction(CommandOptionRule commandOptionRule) : base(commandOptionRule)
        {
        }

        /// <summary>
        /// Turns a CLI category into a contract interface name. For example, "power" becomes
        /// "Ipower"; if an interface named "IPower" extends IContract, its exact spelling is
        /// returned. If that assembly is not loaded or nothing matches, the prefixed text is
        /// returned as is.
        /// </summary>
        private static string GetContrastIgnoreCase(string categoryName)
        {
            categoryName = "I" + categoryName;
            var contractAssembly = AppDomain.CurrentDomain.GetAssemblies()
                                   .Where(assembly => assembly.GetName().Name == "Torritix.Enterprise.Client.Framework.Contract").FirstOrDefault();
            if (contractAssembly == null)
            {
                return categoryName;
            }
            var contractInterface = contractAssembly.GetTypes().Where(item => item.IsInterface && item.GetInterfaces().Any(subItem => subItem == typeof(IContract)))
                                                    .ToList().Where(contractType => String.Equals(categoryName, contractType.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            return contractInterface == null ? categoryName : contractInterface.Name;
        }

        /// <summary>
        ///     Convert a CLI setting to match the format from Profile contract
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <returns> </returns>
        private static string AdjustSettingName(string settingName)
        {
            // Malformed names throw before any contract call is made; only the first segment is
            // rewritten, and later segments keep the caller's casing.
            CheckSettingItemName(settingName);
            var slices = settingName.Split('.');
            slices[0] = GetContrastIgnoreCase(slices[0]);
            return string.Join(".", slices);
        }

        /// <summary>
        ///     Check if the setting's name is valid
        /// </summary>
        /// <param name="settingItemName">Name of the setting.</param>
        private static void CheckSettingItemName(string settingItemName)
        {
            var slices = settingItemName.Split('.');
            // Four-slice names under Suggestions, StickyBanners or Urls of
            // LorveVan are reported as not found, the same as malformed
            // names.
            if (slices.Length < 2 ||
                slices.Any(slice => string.IsNullOrEmpty(slice)) ||
                (slices.Length == 4 && slices[0] == "LorveVan" && (slices[1] == "Suggestions" || slices[1] == "StickyBanners" || slices[1] == "Urls")))
            {
                throw new InvalidValueProvidedException("Setting property \"" + settingItemName + "\" not found");
            }
        }

        private static string GetSettingPattern(string settingName)
        {
            // Swaps the last segment for a wildcard, so "IPower.Charging.Mode" becomes
            // "IPower.Charging.*". The list call then returns the setting's siblings, which the
            // callers search without regard to case.
            var res = settingName.Split('.');
            res[res.Length - 1] = "*";
            return string.Join(".", res);
        }

        [ExcludeFromCodeCoverage]
        public SettingsItem GetItemIgnoreCase(string name)
        {
            // Listing by pattern lets a name with the wrong case still match. If the list yields
            // nothing, GetItem is asked for the adjusted name as typed.
            var settingName = AdjustSettingName(name);
            return GetItemList(GetSettingPattern(settingName))
                   .FirstOrDefault(item => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase)) ??
                   GetItem(settingName);
        }

        /// <summary>
        ///     Gets the item list by category.
        /// </summary>
        /// <param name="category"> The category.</param>
        /// <returns> </returns>
        [ExcludeFromCodeCoverage]
        public IReadOnlyList<SettingsItem> GetItemListByCategory(string category)
        {
            var contractName = GetContrastIgnoreCase(category);
            // Only items whose first segment equals the resolved contract name, ignoring case, are
            // kept from the wildcard listing.
            return GetItemList(contractName + ".*").Where(item => string.Equals(item.Name.Invariant.ToString().Split('.')[0],
                                                                                contractName, StringComparison.OrdinalIgnoreCase))
                                                   .ToList();
        }

        /// <summary>
        ///     Invoke set value.
        /// </summary>
        /// <param name="name"> setting name</param>
        /// <param name="value"> setting value</param>
        /// <returns>if success</returns>
        public static Result SetItemValue(string name, object value)
        {
            var settingName = AdjustSettingName(name);
            // Internal settings are left out of the case-insensitive search. The GetItem fallback
            // below does not apply that filter, so an internal setting can still be found there
            // when its name is given with the correct case.
            var findSetting = GetItemList(GetSettingPattern(settingName)).Where(x => x.Metadata.IsInternal == false).FirstOrDefault(item => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase));
            if (findSetting == null)
            {
                findSetting = GetItem(settingName);
                if (findSetting == null)
                {
                    return SettingsChangeResult.Fail(FailCode.SettingNotFound,
                                              new DisplayableValue<string>("The setting name may be invalid or not present at this time because the parent feature has been disabled."));
                }
            }
            // Read-only settings return a ReadOnly result before any conversion, so no write is
            // attempted.
            if (findSetting.Metadata.IsReadOnly)
            {
                return SettingsChangeResult.ReadOnly();
            }

            //preparation for different types
            var stringValue = value.ToString();
            // The stored value's runtime type decides how the input is converted: strings are
            // checked against SupportedValues, and other types go through a TypeDescriptor
            // converter.
            if (findSetting.Value.Invariant is string)
            {
                var supportedValues = findSetting.Metadata.SupportedValues;

                if (supportedValues != null)
                {
                    var supportedValueList = supportedValues.ToList();
                    // The match ignores case, and the value that is stored is the supported
                    // value's own spelling; for example, "on" is stored as "On" when "On" is
                    // listed.
                    var index = supportedValueList.FindIndex(x => x.Equals(stringValue, StringComparison.OrdinalIgnoreCase));
                    if (index == -1)
                    {
                        return SettingsChangeResult.Fail(FailCode.SettingValueTypeMismatch,
                                                  new DisplayableValue<string>(string.Format("Value ({0}) does not match any of the supported values", value)));
                    }
                    else
                    {
                        value = supportedValueList[index];
                    }

                }

            }
            else if (findSetting.Value.Invariant != null)
            {
                // For example, a bool setting converts "true" through BooleanConverter. Any
                // exception thrown by the conversion is rethrown as InvalidValueProvidedException
                // carrying the converter's message.
                var converter = TypeDescriptor.GetConverter(findSetting.Value.Invariant.GetType());
                try
                {
                    value = converter.ConvertFromString(stringValue);
                }
                catch (Exception e)
                {
                    throw new InvalidValueProvidedException(e.Message);
                }
            }
            // When the stored value is null, neither branch runs and the caller's value is passed
            // to SetValue unchanged. The name written is the one the contract reported, not the
            // one the user typed.
            return SetValue(findSetting.Name.Invariant, value);
        }

        public Result SetProximityWalkAwayLockTimer(string name, string value)
        {
            // Only an existing WalkAwayLock item whose value is false blocks the timer change;
            // when the item is missing, the comparison is false and the write goes ahead.
            if ((bool?)GetItem("IProximitySensor.WalkAwayLock")?.Value.Invariant == false)
            {
                return new FailResult(FailCode.LockOnRangeNotSupported);
            }
            else
            {
                return SetItemValue(name, value);
            }
        }

        public Result SetPowerChargingModeValue(string name, string value)
        {
            // The value is read before the write so it can be compared with the value read after
            // it.
            var item = GetItemIgnoreCase(name);
            var setResult = SetItemValue(name, value);

            if (SettingsChangeResultEx.IsFailed(setResult))
            {
                return setResult;
            }

            // A write that reports success but leaves the value's string form unchanged is treated
            // as a locked charging mode. Asking for the value that is already in effect therefore
            // also returns this failure.
            if (GetItemIgnoreCase(name).Value.Invariant.ToString() == item.Value.Invariant.ToString())
            {
                /* Setting has not been updated */
                return new FailResult(FailCode.ValueChangeNotSupported,
                                      new DisplayableValue<string>("Charging Mode is locked and can't be changed."));
            }

            return setResult;
        }

        public Result SetWalkAwayMuteValue(string name, string value)
        {
            // Any exception in this block, including a failed sensor query or a conversion error
            // from SetItemValue, is turned into the WalkAwayMuteNotSupported failure below.
            try
            {
                // Hardware whose sensor category is ValueChange skips the check below that one of
                // the other features is enabled.
                bool validHardwareAddition = ((SensorCategory)InvokeContractMethod("IProximitySensor", "GetSensorCategory") != SensorCategory.ValueChange);
                var lockSettings = GetItem("IProximitySensor.WalkAwayLock");
                var lookAwaySettings = GetItem("IProximitySensor.LookAwayDetect");
                var keepAliveSettings = GetItem("IProximitySensor.KeepAlive");
                // The check applies only when enabling ("true" in any case) on such hardware.
                // Disabling the setting is always passed straight to SetItemValue.
                if (value.ToLower().Equals("true") & validHardwareAddition)
                {
                    // A missing setting or a null value counts as disabled through
                    // GetValueOrDefault. Enabling fails only when WalkAwayLock, LookAwayDetect and
                    // KeepAlive are all off.
                    if (!((bool?)lockSettings?.Value.Invariant).GetValueOrDefault())
                    {
                        if (!((bool?)lookAwaySettings?.Value.Invariant).GetValueOrDefault())
                        {
                            if (!((bool?)keepAliveSettings?.Value.Invariant).GetValueOrDefault())
                            {
                                return new FailResult(FailCode.WalkAwayMuteNotSupported, new DisplayableValue<string>("Enabling Walk Away Mute requires Walk Away Lock, Look Away Dim, or No Lock On Presence to be enabled."));
                            }
                        }
                    }
                }
                return SetItemValue(name, value);
            }
            catch (Exception)
            {
                return new FailResult(FailCode.WalkAwayMuteNotSupported, new DisplayableValue<string>("Enabling Walk Away Mute requires Walk Away Lock, Look Away Dim, or No Lock On Presence to be enabled."));
            }

        }

        public static Result ImportItem(string name, object value)
        {
            var adjustedName = AdjustSettingName(name);
            // The name is adjusted for this lookup only; SetItemValue is given the original name
            // and adjusts it again itself.
            var existingSetting = GetItem(adjustedName);
            // A setting that does not exist falls through to SetItemValue, which returns
            // SettingNotFound.
            if (existingSetting != null && (string)value == existingSetting.Value.Localized)
            {
                // The imported value is compared with the localized text using ordinal comparison,
                // so "Enabled" against "Enabled" returns Success without writing, while "enabled"
                // goes on to SetItemValue.
                return SettingsChangeResult.Success();
            }
            return SetItemValue(name, value);
        }
    }
}
