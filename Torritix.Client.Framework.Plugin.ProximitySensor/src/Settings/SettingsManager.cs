/*
 * Reads and writes this plugin's settings and their metadata through the plugin instance's
 * PluginSettings, retrying calls that throw. Each method casts the string name to SettingsName. On
 * an exception it sleeps one second and tries again until the budget runs out, then returns
 * default(T), false or null. SetSetting and SetMetaData never retry a non-success result, because
 * the counter is zeroed as soon as the call returns. Retries block the calling thread for the
 * whole sleep time.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;
using System.Threading;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    internal static class SettingsManager
    {
        #region Variables

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SettingsManager));
        #endregion

        #region Enums/Constants

        /// <summary>
        /// The retry budget of one call; each call counts down its own copy, so an earlier
        /// success or exhausted loop leaves later calls their full budget.
        /// </summary>
        private const int RetryCount = 10;

        #endregion

        /// <summary>
        /// Returns the setting converted to T. The conversion sits inside the try, so a value that
        /// Convert.ChangeType cannot turn into T is retried like a failed read. Once retries run
        /// out, it logs an error and yields default(T).
        /// </summary>
        internal static T GetSettingValue<T> (string settingName)
        {
            int retryCount = RetryCount;
            do
            {
                try
                {
                    object value = Plugin<ProximitySensor>.Instance.PluginSettings.GetValue((SettingsName)settingName);
                    retryCount = 0;
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                catch (Exception ex)
                {
                    if ( retryCount > 0)
                    {
                        // The hardcoded 10 matches RetryCount, so the logged attempt number counts
                        // up: the first failure logs 0 and the tenth logs 9.
                        _Logger.Debug($@"{10 - retryCount} Retry to GetSettingValue {settingName}");
                        Thread.Sleep(1000);
                        continue;
                    }
                    _Logger.Error(("Some error occurred while attempting to get a setting value.", ex));
                }
            }
            while (retryCount-- > 0);

            return default(T);
        }

        /// <summary>
        /// Reports only whether reading the setting succeeds; the value is discarded. With retry
        /// false, one failed read returns false at once. With retry true it retries like the other
        /// methods, and running out of retries returns false without an error log.
        /// </summary>
        internal static bool Exists(string settingName, bool retry = true)
        {
            int retryCount = RetryCount;
            do
            {
                try
                {
                    object value = Plugin<ProximitySensor>.Instance.PluginSettings.GetValue((SettingsName)settingName);
                    retryCount = 0;
                    return true;
                }
                catch
                {
                    if (retry && (retryCount > 0))
                    {
                        _Logger.Debug($@"{10 - retryCount} Retry to get {settingName} exists");
                        Thread.Sleep(1000);
                        continue;
                    }
                }

                if (retry == false)
                    break;
            }
            while (retryCount-- > 0);

            return false;
        }

        internal static bool SetSetting<T>(string settingName, T value)
        {
            int retryCount = RetryCount;
            do
            {
                try
                {
                    var output = Plugin<ProximitySensor>.Instance.PluginSettings.SetValue((SettingsName)settingName, value);
                    // Zeroing the counter means a call that returns without throwing is never
                    // repeated. A failed or cancelled result is only logged, and the method
                    // returns false.
                    retryCount = 0;

                    if (SettingsChangeResultEx.IsSucceeded(output))
                    {
                        _Logger.Info($@"Attempt to set value { value } for {settingName} is successful.");
                        return true;
                    }

                    if (SettingsChangeResultEx.IsFailed(output, out DisplayableValue<String>? failureReason))
                        _Logger.Error(("Some error occurred while attempting to set the value.", failureReason));
                    else if (SettingsChangeResultEx.IsCancelled(output))
                        _Logger.Info($@"Attempt to set value {value} for {settingName} is cancelled.");
                }
                catch (Exception ex)
                {
                    if (retryCount > 0)
                    {
                        _Logger.Debug($@"{10 - retryCount} Retry to SetValue {settingName}");
                        Thread.Sleep(1000);
                        continue;
                    }
                    _Logger.Error(("Some error occurred while attempting to set a setting value.", ex));
                }
            }
            while (retryCount-- > 0);

            return false;
        }

        internal static SettingsBaseItemMetadata GetSettingsMetaData(string settingName)
        {
            int retryCount = RetryCount;
            do
            {
                try
                {
                    // A missing item yields null through ?. without an exception, so null is
                    // returned at once with no retry.
                    SettingsBaseItemMetadata value = Plugin<ProximitySensor>.Instance.PluginSettings.GetItem((SettingsName)settingName)?.Metadata;
                    retryCount = 0;
                    return value;
                }
                catch (Exception ex)
                {
                    if (retryCount > 0)
                    {
                        _Logger.Debug($@"{10 - retryCount} Retry to GetSettingsMetaData {settingName}");
                        Thread.Sleep(1000);
                        continue;
                    }
                    _Logger.Error(("Some error occurred while attempting to get meta data for a setting value.", ex));
                }
            }
            while (retryCount-- > 0);

            return null;
        }

        internal static bool SetMetaData<T>(string settingName, T value)
        {
            int retryCount = RetryCount;
            do
            {
                try
                {
                    // The conversion to SettingsBaseItemMetadata is inside the try, so a value it
                    // cannot convert is retried like a failing call before false is returned.
                    var output = Plugin<ProximitySensor>.Instance.PluginSettings.SetMetadata((SettingsName)settingName, (SettingsBaseItemMetadata)Convert.ChangeType(value, typeof(SettingsBaseItemMetadata)));
                    retryCount = 0;

                    if (SettingsChangeResultEx.IsSucceeded(output))
                    {
                        _Logger.Info($@"Attempt to set the meta data value { value } for {settingName} is successful.");
                        return true;
                    }

                    if (SettingsChangeResultEx.IsFailed(output, out DisplayableValue<String>? failureReason))
                        _Logger.Error(("Some error occurred while attempting to set the meta data value.", failureReason));
                    else if (SettingsChangeResultEx.IsCancelled(output))
                        _Logger.Info($@"Attempt to set meta data value {value} for {settingName} is cancelled.");
                }
                catch (Exception ex)
                {
                    if (retryCount > 0)
                    {
                        _Logger.Debug($@"{10 - retryCount} Retry to SetMetaData {settingName}");
                        Thread.Sleep(1000);
                        continue;
                    }
                    _Logger.Error(("Some error occurred while attempting to set meta data for a setting value.", ex));
                }
            }
            while (retryCount-- > 0);

            return false;
        }

    }
}
