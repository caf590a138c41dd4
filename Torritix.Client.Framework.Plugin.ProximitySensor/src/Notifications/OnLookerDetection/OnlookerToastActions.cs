/*
 * Handles the buttons of the onlooker-detection toast and the end of a snooze. Applying or
 * removing the safe-screen effect goes through ToastNotifications, and only when the
 * ODScreenEffect setting is ScreenSafe. Snoozing disables detection on the human-presence client,
 * sets PersistentSettings.IsODSnoozeActive, starts the ODSnoozeTimer scheduler event and announces
 * both changes. When the timer fires, ODSnoozeTimerCallback calls StopSnooze, which reverses each
 * of those steps and restores the flag if re-enabling fails. The handlers catch and log exceptions
 * rather than passing them to the toast code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;


namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.OnLookerDetection
{
    /// <summary>
    ///     For On Looker Toast Actions
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class OnLookerToastActions
    {
        /// <summary>
        ///     The Logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(OnLookerToastActions));

        /// <summary>
        ///     Holds the timer.
        /// </summary>
        public static Timer Timer { get; private set; }

        /// <summary>
        ///  Close Button functionality
        /// </summary>
        internal static void OnLookerCloseButtonEvent()
        {
            // Nothing to do now
        }

        /// <summary>
        ///  On Looker Apply Screen Effect Button Event
        /// </summary>
        internal static void OnLookerApplyScreenEffectButtonEvent()
        {
            // Failures are only logged, so the toast caller never sees an exception from this
            // action.
            try
            {
                // Any effect other than ScreenSafe returns without doing anything.
                if ((ODScreenEffect)Settings.Settings.ODScreenEffect.Value != ODScreenEffect.ScreenSafe)
                {
                    return;
                }
                // SetSafeScreen reports success as a bool. The result only selects the log
                // message, and there is no retry.
                var isSafeScreen = ToastNotifications.SetSafeScreen(true);
                if (isSafeScreen)
                {
                    _Logger.Info(string.Format(
                                      "{0} - {1} is enabled successfully.",
                                      Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                      ODScreenEffect.ScreenSafe));
                }
                else
                {
                    _Logger.Error(string.Format(
                                      "{0} - Some error occurred and {1} is not enabled.",
                                      Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                      ODScreenEffect.ScreenSafe));
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in OnLookerApplyScreenEffectButtonEvent() method.", ex);
            }
        }

        /// <summary>
        ///  On Looker Keep Detection Button Event functionality
        /// </summary>
        internal static void OnLookerKeepDetectionButtonEvent()
        {
        }


        /// <summary>
        ///  On Looker Snooze Button Event functionality
        /// </summary>
        internal static void OnLookerSnoozeButtonEvent()
        {
            try
            {
                // The setting value is cast to int and passed unchanged to TriggerSnoozeTimer; the
                // log treats it as minutes.
                var period = (int)Settings.Settings.ODSnoozeTimer.Value;
                _Logger.Info(string.Format(
                                  "{0} - On Looker Detection will be snoozed for {1} minutes --Test",
                                  Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                  period));
                // Detection is switched off before the flag and the timer are set. If an exception
                // occurs partway, the earlier steps stay in effect, for example detection disabled
                // while the flag is still false.
                ProximitySensorConfiguration.HumanPresenceClient.OnLookerDetectionSettings.SetIsEnabled(false);
                // StopSnooze checks this flag. Without it, the timer callback returns immediately
                // and detection stays disabled.
                PersistentSettings.IsODSnoozeActive = true;
                Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.TriggerSnoozeTimer(SchedulerEventType.ODSnoozeTimer, period);
                // Announces both setting changes with their old and new values. StopSnooze sends
                // the reverse pair.
                AnnunciatorNotifications.SendAnnunciatorMessages(new List<ChangedSettings> {
                new ChangedSettings(new SettingsName("OnlookerDetection"), valueTo: false, valueFrom: true),
               new ChangedSettings(new SettingsName("IsODSnoozeActive"), valueTo: true, valueFrom: false)
               });
                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - On Looker Detection will be snoozed callback created");
            }
            catch (Exception ex)
            {
                _Logger.Error(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in OnLookerSnoozeButtonEvent() method.", ex);
            }
        }

        /// <summary>
        ///  On Looker Remove Safe Screen Effect Event functionality
        /// </summary>
        internal static void OnLookerRemoveSafeScreenEffectEvent()
        {
            try
            {
                _Logger.Info(string.Format(
                                  "{0} - Screen Effect selected: {1}",
                                  Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                  Settings.Settings.ODScreenEffect.Value));
                // Removal proceeds only when every guard passes: the effect is ScreenSafe,
                // notifications are on, the prompt is off, and the safe screen is active. Each
                // failed guard returns silently, so the log line after a guard appears only when
                // that guard passed.
                if ((ODScreenEffect)Settings.Settings.ODScreenEffect.Value !=ODScreenEffect.ScreenSafe)
                {
                    return;
                }
                // Convert.ToBoolean turns the stored setting value into a flag; a false value ends
                // the method here.
                if (!Convert.ToBoolean(Settings.Settings.ODNotification.Value))
                {
                    return;
                }
                _Logger.Info(string.Format(
                                  "{0} - OD Notification: {1}",
                                  Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                  Settings.Settings.ODNotification.Value));
                // When the prompt setting is enabled, the safe screen is left in place.
                if (Convert.ToBoolean(Settings.Settings.ODPrompt.Value))
                {
                    return;
                }
                _Logger.Info(string.Format(
                                  "{0} - OD Prompt: {1}",
                                  Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                  Settings.Settings.ODPrompt.Value));
                // Turning the filter off is attempted only when it is currently active.
                if (!ToastNotifications.ValidateIfSafeScreenIsActive())
                {
                    return;
                }
                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Safe screen is currently active.");
                // The outcome of SetSafeScreen(false) only selects between the success and error
                // log messages.
                var disableFilterResult = ToastNotifications.SetSafeScreen(false);
                if (disableFilterResult)
                {
                    _Logger.Info(string.Format(
                                      "{0} - {1} is disabled successfully.",
                                      Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                      ODScreenEffect.ScreenSafe));
                }
                else
                {
                    _Logger.Error(string.Format(
                                      "{0} - Some error occurred and {1} is not disabled.",
                                      Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity,
                                      ODScreenEffect.ScreenSafe));
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(
                    Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in OnLookerRemoveSafeScreenEffectEvent() method.",
                    ex);
            }
        }

        /// <summary>
        ///  OnLooker Snooze Timer Callback functionality
        /// </summary>
        /// <param name="onLookerDetection">
        /// On Looker Detection parameter
        /// </param>
        internal static void ODSnoozeTimerCallback(object onLookerDetection)
        {
            // The object parameter matches the shape of a System.Threading TimerCallback.
            _Logger.Debug(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - TestODSnooze: Snooze timer call back is called.");
            try
            {
                // The false result from a failed refresh is only logged, and the snooze flag stays
                // set.
                var result = StopSnooze();
                _Logger.Info(result
                            ? Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - ODSnooze: On Looker Detection Snooze is stopped successfully from ODSnoozeTimerCallback()."
                            : Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - ODSnooze: On Looker Detection Snooze is Unsuccessful.");
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception occurred in SnoozeTimerCallback() method.", ex);
            }
        }

        /// <summary>
        ///  Stop Snooze functionality
        /// </summary>
        /// <returns>
        ///     True if stop snooze is successful
        /// </returns>
        internal static bool StopSnooze()
        {

            // Not being snoozed counts as success, so a repeated or late callback does nothing and
            // returns true.
            if (!PersistentSettings.IsODSnoozeActive)
            {
                return true;
            }
            try
            {
                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Snooze is reset entered.");
                //set snooze state to false
                PersistentSettings.IsODSnoozeActive = false;
                // The flag is cleared before the refresh. On FailResult it is restored, so the
                // state still reads as snoozed and the timer event remains registered.
                if (Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.RefreshOnlookerState() is FailResult)
                {
                    PersistentSettings.IsODSnoozeActive = true;
                    _Logger.Error("Unable to Stop the ODSnooze ");
                    return false;
                }

                //Remove the snooze timer scheduler
                var scheduler = Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.Scheduler;
                // The timer event is removed only after the refresh succeeded.
                scheduler.UnregisterEvent((int)SchedulerEventType.ODSnoozeTimer);
                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Snooze is reset and On Looker Detection is enabled.");
                // Announces detection turning back on and the snooze ending, the reverse of the
                // pair sent when snoozing.
                AnnunciatorNotifications.SendAnnunciatorMessages(new List<ChangedSettings> {
                  new ChangedSettings(new SettingsName("OnlookerDetection"), valueTo: true, valueFrom: false),
                  new ChangedSettings(new SettingsName("IsODSnoozeActive"), valueTo: false, valueFrom: true)
                  });
                return true;
            }
            catch (AggregateException ae)
            {
                // Only AggregateException is caught here. Any other exception leaves the flag as
                // it stood at that point and reaches the caller; ODSnoozeTimerCallback catches and
                // logs it.
                PersistentSettings.IsODSnoozeActive = true;
                _Logger.Error("Exception occurred in StopSnooze() method. " + ae.Flatten(), ae);
                return false;
            }
        }
    }
}
