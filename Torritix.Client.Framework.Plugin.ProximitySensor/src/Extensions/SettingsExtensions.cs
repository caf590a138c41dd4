/*
 * Reads and writes plugin settings by name through the ISettings service taken from the plugin's
 * command router. Both methods first look the name up in GetItemList(settingName), matching item
 * names case-insensitively, and touch the value only if an item is found. GetSetting reports
 * failure by returning an empty string or null. SetSetting reports failure with a FailResult.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    [ExcludeFromCodeCoverage]
    internal static class SettingsExtensions
    {
        #region logger
        /// <summary>
        /// The Logger object
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SettingsExtensions));
        #endregion logger

        #region methods
        /// <summary>
        /// Gets the settings for a given setting name
        /// </summary>
        /// <param name="settingName">The settings name to get the value from</param>
        /// <returns>Returns the setting value</returns>
        internal static string GetSetting(string settingName)
        {
            // Returned unchanged when the setting is not found, or when an exception occurs before
            // the value is read.
            string
                settingValue = string.Empty;
            try
            {
                ISettings
                    settings = ((PluginPrinciple)Plugin<ProximitySensor>.Instance).CommandRouter.Get<ISettings>();

                var
                    settingItem = settings.GetItemList(settingName)
                                        .FirstOrDefault(item => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase));

                if (settingItem != null)
                {
                    // If GetValue gives null, settingValue becomes null before the throw below.
                    // The catch then logs an error, and the method returns null rather than the
                    // empty string.
                    settingValue = settings.GetValue(new SettingsName(settingName))?.ToString();
                    if (settingValue == null)
                    {
                        throw new Exception("null object");
                    }
                }

            }
            catch (Exception ex)
            {
                _Logger.Error($"GetSetting: Failed to get {settingName} value", ex);
            }

            // Logged on every path, including failures.
            _Logger.Info($"GetSetting: {settingName} and Value: {settingValue}");
            return settingValue;
        }

        /// <summary>
        /// Sets the settings for a given setting name
        /// </summary>
        /// <param name="settingName">The settings name to get the value from</param>
        /// <param name="value">The value to set</param>
        /// <returns>Returns the setting value</returns>
        internal static Result SetSetting(string settingName, object value)
        {
            try
            {
                ISettings
                    settings = ((PluginPrinciple)Plugin<ProximitySensor>.Instance).CommandRouter.Get<ISettings>();

                var
                    setting = settings.GetItemList(settingName)
                                        .FirstOrDefault(item => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase));

                // An unknown name fails with UnknownError without calling SetValue. Otherwise the
                // result of SetValue is returned as is.
                return setting == null ? new FailResult(FailCode.UnknownError) : settings.SetValue(new SettingsName(settingName), value);
            }
            catch (Exception ex)
            {
                _Logger.Error($@"{nameof(SetSetting)}: Failed to set {settingName} value {value}", ex);
                // Any exception from the lookup, the cast or SetValue becomes a FailResult with
                // FailCode.Exception instead of propagating.
                return new FailResult(FailCode.Exception);
            }
        }

        #endregion
    }
}
