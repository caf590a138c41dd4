/*
 * Shows proximity-sensor overlay toasts and, depending on the prompt flag and the current
 * SafeScreen setting, turns SafeScreen on or off through the "IPrivacy.SafeScreen" setting. Each
 * entry point takes one of two paths. SingleOnLookerEvent and FrequentOnLookerEvent map a scenario
 * string to a private builder and only log its boolean result. NBCPNotification and
 * ActionWhenIntruderLeavesFOV run directly and return their result. Every builder fills a
 * GenericDialogTemplate and hands it to TriggerOverlayNotificationWithTemplate, which posts it
 * through the plugin's IToast command. The SafeScreen builders record in
 * PersistentSettings.IsSafeScreenEnabledPreviously whether SafeScreen was already on at detection
 * time, and ActionWhenIntruderLeavesFOV reads that flag later, so those builders must run first.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications
{
    /// <summary>
    /// A stateless static helper: the only field is the logger, and all lasting state goes through
    /// PersistentSettings and the Privacy setting store. It is excluded from coverage measurement,
    /// and every method is static, so the class is never instantiated for its behaviour.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class ToastNotifications
    {
        /// <summary>
        /// One logger is shared by all methods. Most messages are prefixed with the plugin's
        /// PluginIdentity so entries can be attributed to this plugin.
        /// </summary>
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(ToastNotifications));

        /// <summary>
        /// Builds one overlay that reports the given network. The caller chooses which toggle
        /// buttons appear by passing null or a value for each flag. For example, onlooker = true
        /// and adaptive = null adds only the onlooker toggle, shown in the on state. Returns true
        /// only when the toast layer answers SUCCESS; exceptions from posting propagate to the
        /// caller because this method has no catch.
        /// </summary>
        internal static bool NBCPNotification(string network, string friendlyname, bool? onlooker, bool? adaptive)
        {
            // The caller-supplied friendlyname takes the first constructor slot, the one the other
            // builders fill with a fixed template name such as
            // "PresenceDetectionOverlayNotification". The title is the "Overlay_NBCP_Title"
            // resource key.
            var dialogTemplate = new GenericDialogTemplate(friendlyname,
                "IProximitySensor",
                "Overlay_NBCP_Title",
                string.Empty);
            // The wording token "{%value%}" in the localized text is substituted with the network
            // name, so the title can quote it.
            dialogTemplate.WordingTokenDictionary.Add("{%value%}", network);
            // The network name is also attached as notification data under "ssid", presumably for
            // whoever handles the toast's actions.
            dialogTemplate.NotificationData.Add("ssid", network);

            // A null flag means the feature has no state to report, so its toggle is left out
            // rather than shown in a default position. The action id is the enum name, so the
            // handler must match on that string.
            if (onlooker != null)
            {
                dialogTemplate.AddToggleButton(PresenceDetectionToastAction.OnlookerNBCPActiveState.ToString(), "Overlay_NBCP_ToggleButton_OD", onlooker.Value);
            }
            if (adaptive != null)
            {
                dialogTemplate.AddToggleButton(PresenceDetectionToastAction.AdaptiveDimmingNBCPActiveState.ToString(), "Overlay_NBCP_ToggleButton_LAD", adaptive.Value);
            }

            // Every overlay built in this class that shows buttons or a key registers the Esc key
            // this way, so the user can always dismiss the overlay from the keyboard.
            dialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
            // Posting can throw. TriggerOverlayNotificationWithTemplate logs and rethrows, and
            // nothing here catches the exception.
            return TriggerOverlayNotificationWithTemplate(dialogTemplate);
        }

        /// <summary>
        /// Dispatches a single-onlooker scenario to its builder and turns the builder's boolean
        /// into Info or Error log lines. Nothing is returned, so callers cannot see whether a toast
        /// appeared. Any exception from a builder or from logging is caught at the bottom, so this
        /// method never throws.
        /// </summary>
        internal static void SingleOnLookerEvent(string scenario, bool oDPrompt)
        {
            try
            {
                // String matching is exact and case-sensitive, and there is no default branch. An
                // unrecognised scenario, including null, falls through without a toast or a log
                // entry.
                switch (scenario)
                {
                    // The builder's return value drives the logs. With oDPrompt = true it reports
                    // the prompt template, and with false it reports the "_Apply" template that
                    // SingleEventODNotifyTrue posts in that case.
                    case "SingleEventODNotifyTrue":
                        if (SingleEventODNotifyTrue(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Single Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification_Apply. Toast triggered successfully when ODPrompt is disabled and on Single Onlooker event.");
                            }
                        }
                        else
                        {
                            // One Error message is chosen by the prompt flag. The same pair of
                            // messages is used by every failing case of this dispatcher.
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Single Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Single Onlooker event")}");
                        }
                        break;

                    // This branch logs exactly as the "NotifyTrue" case does. The two scenarios
                    // differ only in what the builder posts when oDPrompt is false.
                    case "SingleEventODNotifyFalse":
                        if (SingleEventODNotifyFalse(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Single Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification_Apply. Toast triggered successfully when ODPrompt is disabled and on Single Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Single Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Single Onlooker event")}");
                        }
                        break;

                    // The prompt flag is checked here, before the builder runs, because
                    // SingleEventODNotifyNoScreenEffect takes no flag. With oDPrompt false, no
                    // toast is attempted.
                    case "SingleEventODNotifyNoScreenEffect":
                        if (oDPrompt)
                        {
                            if (SingleEventODNotifyNoScreenEffect())
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Single Onlooker event.");
                            }
                            else
                            {
                                // A false result from the builder is logged at Info level, not
                                // Error. The builder returns false both when posting throws and
                                // when the toast layer refuses the toast.
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No Toast will be triggered as some error occurred On Looker Detection.");
                            }
                        }
                        else
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No Toast will be triggered as On Looker Notification is disabled.");
                        }
                        break;

                    // The SafeScreen variants may also write the Privacy setting and update
                    // PersistentSettings.IsSafeScreenEnabledPreviously, so this case has side
                    // effects beyond the toast.
                    case "SingleEventODNotifyTrueSafeScreen":
                        if (SingleEventODNotifyTrueSafeScreen(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Single Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is disabled and on Single Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Single Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Single Onlooker event")}");
                        }
                        break;

                    // With oDPrompt false, SingleEventODNotifyFalseSafeScreen can return true
                    // without posting anything, yet the success line below still says a toast was
                    // triggered.
                    case "SingleEventODNotifyFalseSafeScreen":
                        if (SingleEventODNotifyFalseSafeScreen(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Single Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is disabled and on Single Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Single Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Single Onlooker event")}");
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // This catch guarantees the dispatcher never throws.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in SingleOnLookerEvent() method.", e);
            }
        }

        /// <summary>
        /// This is the frequent-onlooker counterpart of SingleOnLookerEvent, with the same
        /// structure. It maps a scenario to a builder, logs the result, and swallows exceptions, so
        /// it never throws and returns nothing.
        /// </summary>
        internal static void FrequentOnLookerEvent(string scenario, bool oDPrompt)
        {
            try
            {
                // The matching rules are the same as in SingleOnLookerEvent: exact, case-sensitive
                // names and no default. An unmatched scenario is silently ignored.
                switch (scenario)
                {
                    case "FrequentEventODNotifyTrue":
                        if (FrequentEventODNotifyTrue(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Frequent Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification_Apply. Toast triggered successfully when ODPrompt is disabled and on Frequent Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Frequent Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Frequent Onlooker event")}");
                        }
                        break;

                    case "FrequentEventODNotifyFalse":
                        if (FrequentEventODNotifyFalse(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Frequent Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionTexturizeOverlayNotification_Apply. Toast triggered successfully when ODPrompt is disabled and on Frequent Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Frequent Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Frequent Onlooker event")}");
                        }
                        break;

                    // As in the single-onlooker case, the prompt gate lives in the dispatcher,
                    // because FrequentEventODNotifyNoScreenEffect takes no flag.
                    case "FrequentEventODNotifyNoScreenEffect":
                        if (oDPrompt)
                        {
                            if (FrequentEventODNotifyNoScreenEffect())
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Frequent Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No Toast will be triggered as some error occurred On Looker Detection.");
                            }
                        }
                        else
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No Toast will be triggered as On Looker Notification is disabled.");
                        }
                        break;

                    // This may write "IPrivacy.SafeScreen" and PersistentSettings flags before any
                    // toast is posted.
                    case "FrequentEventODNotifyTrueSafeScreen":
                        if (FrequentEventODNotifyTrueSafeScreen(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Frequent Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is disabled and on Frequent Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Frequent Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Frequent Onlooker event")}");
                        }
                        break;

                    // With oDPrompt false, the builder reports success without a toast when
                    // SafeScreen is already on or is switched on successfully.
                    case "FrequentEventODNotifyFalseSafeScreen":
                        if (FrequentEventODNotifyFalseSafeScreen(oDPrompt))
                        {
                            if (oDPrompt)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is enabled and on Frequent Onlooker event.");
                            }
                            else
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Event Type: PresenceDetectionOverlayNotification. Toast triggered successfully when ODPrompt is disabled and on Frequent Onlooker event.");
                            }
                        }
                        else
                        {
                            _Logger.Error($"{(oDPrompt ? Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is enabled and on Frequent Onlooker event" : Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred on triggering Toast when ODPrompt is disabled and on Frequent Onlooker event")}");
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from a builder or from logging ends here, so this dispatcher never
                // throws either.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in FrequentOnLookerEvent() method.", e);
            }
        }

        /// <summary>
        /// Posts the plain onlooker overlay with only the Esc key and no buttons. Unlike the other
        /// builders it takes no prompt flag, because SingleOnLookerEvent has already checked it.
        /// </summary>
        private static bool SingleEventODNotifyNoScreenEffect()
        {
            try
            {
                var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionOverlayNotification",
                    "IProximitySensor",
                    "Overlay_Detecting_Onlooker_Title",
                    string.Empty);

                genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                // A rethrow from TriggerOverlayNotificationWithTemplate is caught below and turned
                // into false.
                return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", e);
            }
            // This return is reached only after the catch has logged an exception. The try block
            // returns on its own in every other case.
            return false;
        }

        /// <summary>
        /// Chooses between two templates. With the prompt enabled, the user gets Close and Yes, and
        /// Yes maps to ApplyScreenEffect. With it disabled, the "_Apply" template is posted with
        /// only Close. Returns the posting result, and false if posting throws.
        /// </summary>
        private static bool SingleEventODNotifyTrue(bool oDPrompt)
        {
            try
            {
                // With the prompt enabled, the user decides whether the screen effect is applied.
                if (oDPrompt)
                {
                    var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Enable_Screen_Effect_Title",
                        string.Empty);

                    genericDialogTemplate.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                    genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);
                    genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                }
                // With the prompt disabled, the template name ends in "_Apply" and the title drops
                // the "Enable_Screen_Effect" wording. This suggests the effect is applied without
                // asking and the overlay only informs the user.
                var genericDialogTemplateOnlook = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification_Apply",
                    "IProximitySensor",
                    "Overlay_Detecting_Onlooker_Title",
                    string.Empty);

                genericDialogTemplateOnlook.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                genericDialogTemplateOnlook.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                return TriggerOverlayNotificationWithTemplate(genericDialogTemplateOnlook);
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", e);
                return false;
            }
        }

        /// <summary>
        /// The prompt-enabled branch is identical to SingleEventODNotifyTrue. The difference lies
        /// entirely in the prompt-disabled branch below.
        /// </summary>
        private static bool SingleEventODNotifyFalse(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Enable_Screen_Effect_Title",
                        string.Empty);

                    genericDialogTemplate.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                    genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);
                    genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                }
                // The "_Apply" template is posted with an empty title and no buttons or keys. This
                // is unlike the "NotifyTrue" variant, which adds a title, a Close button and Esc.
                var genericDialogTemplateTexturizeNotify = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification_Apply",
                    "IProximitySensor",
                    string.Empty,
                    string.Empty);

                return TriggerOverlayNotificationWithTemplate(genericDialogTemplateTexturizeNotify);
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", e);
                return false;
            }
        }

        /// <summary>
        /// Posts the frequent-onlooker overlay with two buttons: Snooze, and a Yes button that
        /// sends KeepDetection. It takes no prompt flag, because FrequentOnLookerEvent gates it.
        /// Exceptions are caught and reported as false.
        /// </summary>
        private static bool FrequentEventODNotifyNoScreenEffect()
        {
            try
            {
                var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionOverlayNotification",
                    "IProximitySensor",
                    "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                    string.Empty);

                // Buttons appear in the order they are added, here Snooze then Yes. Their action
                // strings are the enum names, which must match whatever handles them.
                genericDialogTemplate.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.KeepDetection.ToString(), ToastButtonType.Session);

                genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", e);
            }
            return false;
        }

        /// <summary>
        /// With the prompt enabled, it offers Snooze, or Yes mapped to ApplyScreenEffect. With it
        /// disabled, it posts the "_Apply" template with an empty title and no buttons, matching
        /// SingleEventODNotifyFalse.
        /// </summary>
        private static bool FrequentEventODNotifyFalse(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                        string.Empty);

                    genericDialogTemplate.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                    genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);

                    genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                }
                var genericDialogTemplateTexturizeNotification = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification_Apply",
                    "IProximitySensor",
                    string.Empty,
                    string.Empty);

                return TriggerOverlayNotificationWithTemplate(genericDialogTemplateTexturizeNotification);
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", e);
                return false;
            }
        }

        /// <summary>
        /// The prompt-enabled branch matches FrequentEventODNotifyFalse. With the prompt disabled
        /// it still shows the keep-detection title and two buttons, but Yes sends Close, so no
        /// screen effect is requested from this overlay.
        /// </summary>
        private static bool FrequentEventODNotifyTrue(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                        string.Empty);

                    genericDialogTemplate.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                    genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);

                    genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                }
                var genericDialogTemplateODPromptDisabled = new GenericDialogTemplate("PresenceDetectionTexturizeOverlayNotification_Apply",
                    "IProximitySensor",
                    "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                    string.Empty);

                genericDialogTemplateODPromptDisabled.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                // In this branch the Yes button carries the Close action, not ApplyScreenEffect.
                genericDialogTemplateODPromptDisabled.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                genericDialogTemplateODPromptDisabled.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                return TriggerOverlayNotificationWithTemplate(genericDialogTemplateODPromptDisabled);
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", e);
                return false;
            }
        }

        /// <summary>
        /// Handles a single onlooker when the screen effect is SafeScreen. It first reads the live
        /// setting, then records that reading in PersistentSettings.IsSafeScreenEnabledPreviously.
        /// With the prompt enabled it only asks the user. With the prompt disabled it switches
        /// SafeScreen on itself when it is off, then always shows a Close-only overlay. Returns the
        /// posting result, or false on any exception.
        /// </summary>
        private static bool SingleEventODNotifyTrueSafeScreen(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    // Because SafeScreen is already on, there is nothing to offer. The user gets
                    // only Close, and the flag remembers that SafeScreen was on before detection.
                    if (ValidateIfSafeScreenIsActive())
                    {
                        // ActionWhenIntruderLeavesFOV reads this flag later to decide whether to
                        // leave SafeScreen on.
                        PersistentSettings.IsSafeScreenEnabledPreviously = true;
                        var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Title",
                        string.Empty);

                        genericDialogTemplate.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                        genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                        return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                    }
                    // SafeScreen is off, so the flag is cleared and the user is offered Yes
                    // (ApplyScreenEffect) to turn it on.
                    PersistentSettings.IsSafeScreenEnabledPreviously = false;
                    var genericDialogTemplateWithToast = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Enable_Screen_Effect_Title",
                        string.Empty);

                    genericDialogTemplateWithToast.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                    genericDialogTemplateWithToast.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);
                    genericDialogTemplateWithToast.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplateWithToast);
                }

                //Detect if safescreen already has been applied by OD
                if (ValidateIfSafeScreenIsActive())
                {
                    PersistentSettings.IsSafeScreenEnabledPreviously = true;
                    var genericDialogTemplateODPromptDisabled = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Title",
                        string.Empty);

                    genericDialogTemplateODPromptDisabled.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                    genericDialogTemplateODPromptDisabled.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplateODPromptDisabled);
                }

                // This point is reached when the prompt is disabled and SafeScreen is off.
                // Clearing the flag lets ActionWhenIntruderLeavesFOV switch SafeScreen back off
                // once the onlooker leaves.
                PersistentSettings.IsSafeScreenEnabledPreviously = false;
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe screen is currently not active.");

                // The setting is written directly here, not through SetSafeScreen. Whatever the
                // outcome, the code goes on to post the overlay.
                var result = SettingsExtensions.SetSetting("IPrivacy.SafeScreen", true);
                if (SettingsChangeResultEx.IsSucceeded(result))
                {
                    // The flag is set only when the write succeeds. If the result is neither
                    // succeeded nor failed, neither branch runs and nothing is logged.
                    PersistentSettings.IsODNotificationThroughPlugin = true;
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - SafeScreen setting in Privacy plugin is set successfully.");
                }
                else if (SettingsChangeResultEx.IsFailed(result, out var reason))
                {
                    _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Failed to set SafeScreen setting in Privacy plugin. Reason: {reason}");
                }

                // The Close-only overlay is posted even if the SafeScreen write failed, so the
                // return value reflects only the toast, not the setting change.
                var genericDialogTemplateEnableScreenEffect = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                    "IProximitySensor",
                    "Overlay_Detecting_Onlooker_Title",
                    string.Empty);

                genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                genericDialogTemplateEnableScreenEffect.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                return TriggerOverlayNotificationWithTemplate(genericDialogTemplateEnableScreenEffect);
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while trying to send a Single Overlay Toast notification when ODNotify is 'True'.", e);
                return false;
            }
        }

        /// <summary>
        /// Same prompt-enabled behaviour as SingleEventODNotifyTrueSafeScreen. With the prompt
        /// disabled, no toast is shown. The method returns true if SafeScreen is already on, or the
        /// result of switching it on through SetSafeScreen(true). The flag is updated from the
        /// reading taken before any change.
        /// </summary>
        private static bool SingleEventODNotifyFalseSafeScreen(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    if (ValidateIfSafeScreenIsActive())
                    {
                        PersistentSettings.IsSafeScreenEnabledPreviously = true;
                        var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Title",
                        string.Empty);

                        genericDialogTemplate.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                        genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                        return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                    }
                    PersistentSettings.IsSafeScreenEnabledPreviously = false;
                    var genericDialogTemplateEnableScreenEffect = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                        "IProximitySensor",
                        "Overlay_Detecting_Onlooker_Enable_Screen_Effect_Title",
                        string.Empty);

                    genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Close_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);
                    genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);
                    genericDialogTemplateEnableScreenEffect.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplateEnableScreenEffect);
                }

                //Detect if safescreen already has been applied by OD
                if (ValidateIfSafeScreenIsActive())
                {
                    // Returns true with no toast and records that SafeScreen was already on; the
                    // path below records that it was off.
                    PersistentSettings.IsSafeScreenEnabledPreviously = true;
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No toast with be triggered and the {ODScreenEffect.Privacy} remains active.");
                    return true;
                }

                // The flag records the off state before SetSafeScreen changes it. That is what
                // later lets ActionWhenIntruderLeavesFOV turn SafeScreen back off.
                PersistentSettings.IsSafeScreenEnabledPreviously = false;
                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No toast with be triggered and the {ODScreenEffect.Privacy} will be applied.");
                // SetSafeScreen reads the setting again. Having just found it off, it normally
                // takes its write branch. A true result there also sets
                // PersistentSettings.IsODNotificationThroughPlugin.
                if (SetSafeScreen(true))
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is enabled successfully.");
                    return true;
                }
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Some error occurred and {ODScreenEffect.Privacy} is not enabled.");
                return false;
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while trying to send a Single Overlay Toast notification when ODNotify is 'False'.", e);
            }
            // This return is reached only after the catch has logged an exception.
            return false;
        }

        /// <summary>
        /// The frequent-onlooker counterpart of SingleEventODNotifyTrueSafeScreen, with the same
        /// decisions and the same flag updates. Every overlay it posts has Snooze and Yes. Yes
        /// sends ApplyScreenEffect only when the prompt is enabled and SafeScreen is off; every
        /// other overlay here sends Close.
        /// </summary>
        private static bool FrequentEventODNotifyTrueSafeScreen(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    if (ValidateIfSafeScreenIsActive())
                    {
                        PersistentSettings.IsSafeScreenEnabledPreviously = true;
                        var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                       "IProximitySensor",
                       "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                       string.Empty);

                        genericDialogTemplate.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                        // SafeScreen is already on, so Yes just closes the overlay rather than
                        // requesting the effect again.
                        genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                        genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                        return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                    }
                    PersistentSettings.IsSafeScreenEnabledPreviously = false;
                    var genericDialogTemplateEnableScreenEffect = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                       "IProximitySensor",
                       "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                       string.Empty);

                    genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                    genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);

                    genericDialogTemplateEnableScreenEffect.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplateEnableScreenEffect);
                }

                // Detect if safescreen already been applied by OD
                if (ValidateIfSafeScreenIsActive())
                {
                    PersistentSettings.IsSafeScreenEnabledPreviously = true;
                    var genericDialogTemplateODPromptDisabled = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                    "IProximitySensor",
                    "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                    string.Empty);

                    genericDialogTemplateODPromptDisabled.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                    genericDialogTemplateODPromptDisabled.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                    genericDialogTemplateODPromptDisabled.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplateODPromptDisabled);
                }

                PersistentSettings.IsSafeScreenEnabledPreviously = false;
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe screen is currently not active.");

                // As in the single-event variant, the setting is written directly and its outcome
                // is only logged. The overlay below is posted whether or not the write succeeded.
                var result = SettingsExtensions.SetSetting("IPrivacy.SafeScreen", true);
                if (SettingsChangeResultEx.IsSucceeded(result))
                {
                    PersistentSettings.IsODNotificationThroughPlugin = true;
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - SafeScreen setting in Privacy plugin is set successfully.");
                }
                else if (SettingsChangeResultEx.IsFailed(result, out var reason))
                {
                    _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Failed to set SafeScreen setting in Privacy plugin. Reason: {reason}");
                }

                // The returned value is the toast result alone. A failed SafeScreen write still
                // yields true if the overlay posts.
                var genericDialogTemplateODPromptNotNeeded = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                    "IProximitySensor",
                    "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                    string.Empty);

                genericDialogTemplateODPromptNotNeeded.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                genericDialogTemplateODPromptNotNeeded.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                genericDialogTemplateODPromptNotNeeded.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                return TriggerOverlayNotificationWithTemplate(genericDialogTemplateODPromptNotNeeded);
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while trying to send a Frequent Overlay Toast notification when ODNotify is 'True'.", e);
                return false;
            }
        }

        /// <summary>
        /// Mirrors SingleEventODNotifyFalseSafeScreen for frequent events. The prompt-enabled
        /// branch shows Snooze and Yes overlays. The prompt-disabled branch posts nothing: it
        /// returns true when SafeScreen is already on, and otherwise returns the result of
        /// SetSafeScreen(true).
        /// </summary>
        private static bool FrequentEventODNotifyFalseSafeScreen(bool oDPrompt)
        {
            try
            {
                if (oDPrompt)
                {
                    if (ValidateIfSafeScreenIsActive())
                    {
                        PersistentSettings.IsSafeScreenEnabledPreviously = true;
                        var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                       "IProximitySensor",
                       "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                       string.Empty);

                        genericDialogTemplate.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                        genericDialogTemplate.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.Close.ToString(), ToastButtonType.Session);

                        genericDialogTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                        return TriggerOverlayNotificationWithTemplate(genericDialogTemplate);
                    }
                    PersistentSettings.IsSafeScreenEnabledPreviously = false;
                    var genericDialogTemplateEnableScreenEffect = new GenericDialogTemplate("PresenceDetectionSafeScreenOverlayNotification",
                       "IProximitySensor",
                       "Overlay_Detecting_Frequent_Onlooker_Keep_Detection_Title",
                       string.Empty);

                    genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Snooze_Button", PresenceDetectionToastAction.Snooze.ToString(), ToastButtonType.Session);
                    genericDialogTemplateEnableScreenEffect.AddButton("Overlay_Yes_Button", PresenceDetectionToastAction.ApplyScreenEffect.ToString(), ToastButtonType.Session);

                    genericDialogTemplateEnableScreenEffect.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                    return TriggerOverlayNotificationWithTemplate(genericDialogTemplateEnableScreenEffect);
                }

                //Detect if safescreen already has been applied by OD
                if (ValidateIfSafeScreenIsActive())
                {
                    // The flag is set to true even though nothing changes. This makes
                    // ActionWhenIntruderLeavesFOV leave SafeScreen as it is.
                    PersistentSettings.IsSafeScreenEnabledPreviously = true;
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No toast with be triggered and the {ODScreenEffect.Privacy} remains active.");
                    return true;
                }

                PersistentSettings.IsSafeScreenEnabledPreviously = false;
                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No toast with be triggered and the {ODScreenEffect.Privacy} will be applied.");
                if (SetSafeScreen(true))
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is enabled successfully.");
                    return true;
                }
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Some error occurred and {ODScreenEffect.Privacy} is not enabled.");
                return false;
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while trying to send a Frequent Overlay Toast notification when ODNotify is 'False'.", e);
            }
            // This return is reached only after the catch has logged an exception.
            return false;
        }

        /// <summary>
        /// Decides what happens once the onlooker is gone, using
        /// PersistentSettings.IsSafeScreenEnabledPreviously and the configured ODScreenEffect. If
        /// SafeScreen was on before detection, nothing is changed. Otherwise a Privacy effect is
        /// switched back off, a Textured effect is left alone, and None posts a removal template.
        /// Returns false for failures, for exceptions, and for any effect value outside those
        /// three.
        /// </summary>
        internal static bool ActionWhenIntruderLeavesFOV()
        {
            try
            {
                // Since SafeScreen was on before detection, this code did not turn it on and must
                // not turn it off. Both branches only log the live state and return true.
                if (PersistentSettings.IsSafeScreenEnabledPreviously)
                {
                    if (Settings.Settings.ODScreenEffect.Value == ODScreenEffect.Privacy)
                    {
                        _Logger.Info(ValidateIfSafeScreenIsActive() ? $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is already active and will continue to be active." : $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is already inactive and will continue to be inactive.");
                        return true;
                    }
                    if (Settings.Settings.ODScreenEffect.Value == ODScreenEffect.Textured)
                    {
                        _Logger.Info(ValidateIfSafeScreenIsActive() ? $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is currently active and will continue to be active." : $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is currently inactive and will continue to be inactive.");
                        return true;
                    }
                    // With the flag set and an effect other than Privacy or Textured, the method
                    // returns false without changing anything.
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Current ODScreenEffect is {ODScreenEffect.None}.");
                    return false;
                }
                // Privacy with the flag cleared means SafeScreen was off before detection. If it
                // is on now, it is switched off. If it is already off, that counts as success.
                if (Settings.Settings.ODScreenEffect.Value == ODScreenEffect.Privacy)
                {
                    if (ValidateIfSafeScreenIsActive())
                    {
                        if (SetSafeScreen(false))
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is disabled successfully.");
                            return true;
                        }
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Some error occurred and {ODScreenEffect.Privacy} is not disabled.");
                        return false;
                    }
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is currently inactive and will continue to be inactive.");
                    return true;
                }
                // The Textured effect is never undone here. Only the SafeScreen state is logged,
                // and the result is true.
                if (Settings.Settings.ODScreenEffect.Value == ODScreenEffect.Textured)
                {
                    _Logger.Info(ValidateIfSafeScreenIsActive() ? $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is currently active and will continue to be active." : $"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is currently inactive and will continue to be inactive.");
                    return true;
                }
                // For None, a "PresenceDetectionScreenEffect_Remove" template with no title,
                // buttons or keys is posted. The result of that post becomes the return value.
                if (Settings.Settings.ODScreenEffect.Value == ODScreenEffect.None)
                {
                    var genericDialogTemplate = new GenericDialogTemplate("PresenceDetectionScreenEffect_Remove",
                        "IProximitySensor",
                        string.Empty,
                        string.Empty);

                    if (TriggerOverlayNotificationWithTemplate(genericDialogTemplate))
                    {
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.None} is removed successfully.");
                        return true;
                    }
                    _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.None} is not removed because of some error.");
                }
            }
            catch (Exception e)
            {
                _Logger.Error("Some error occurred on ActionWhenIntruderLeavesFOV() method.", e);
            }
            // Reached after an exception, after a failed removal post, or when the effect is none
            // of Privacy, Textured or None.
            return false;
        }

        /// <summary>
        /// Reads "IPrivacy.SafeScreen" as text and parses it with Convert.ToBoolean. It returns
        /// false rather than throwing when the value is missing, null or empty, cannot be parsed,
        /// or cannot be read. Every caller therefore treats "unknown" as "off".
        /// </summary>
        internal static bool ValidateIfSafeScreenIsActive()
        {
            try
            {
                var safeScreenValue = SettingsExtensions.GetSetting("IPrivacy.SafeScreen");

                if (!string.IsNullOrEmpty(safeScreenValue))
                {
                    // Convert.ToBoolean(string) accepts "True" or "false" in any case, with
                    // surrounding whitespace. A value such as "1" or "yes" throws FormatException,
                    // which is handled below and yields false.
                    var ValidateSafeScreen = Convert.ToBoolean(safeScreenValue);
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Safe Screen value: {ValidateSafeScreen}");
                    return ValidateSafeScreen;
                }
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe Screen is unavailable in privacy plugin.");
            }
            catch (FormatException formatException)
            {
                // A non-boolean value is logged separately from other failures, but both return
                // false.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - There is a format exception while converting the Privacy SafeScreen setting value.", formatException);
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while identifying if the safe screen is active.", e);
            }
            // This return is reached when the setting is null or empty, and after either catch has
            // run.
            return false;
        }

        /// <summary>
        /// The single place where a template is posted. It converts the template with ToToast and
        /// adds it through the IToast command obtained from the plugin's CommandRouter. The result
        /// is true only for ToastAddRemoveResult.SUCCESS; any other result gives false. Exceptions
        /// are logged and then rethrown, so each caller's own catch decides the final result.
        /// </summary>
        private static bool TriggerOverlayNotificationWithTemplate(GenericDialogTemplate genericDialogTemplate)
        {
            try
            {
                // The cast to PluginPrinciple is what exposes CommandRouter. If the instance is
                // not of that type, an InvalidCastException is raised, logged and rethrown.
                ToastAddRemoveResult toastResult = ((PluginPrinciple)Plugin<ProximitySensor>.Instance).CommandRouter.Get<IToast>().Add(genericDialogTemplate.ToToast());
                return toastResult == ToastAddRemoveResult.SUCCESS;
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while trying to trigger an Overlay notification with generic dialog template.", e);
                // The throw statement preserves the original stack trace. Callers such as
                // NBCPNotification, which have no catch, let the exception escape to their own
                // callers.
                throw;
            }
        }

        /// <summary>
        /// Sets SafeScreen to isEnable, reading the current value first. If SafeScreen is on and
        /// isEnable is true, it returns true without writing. Every other case writes the setting.
        /// A successful write sets PersistentSettings.IsODNotificationThroughPlugin and returns
        /// true. A failed write returns false. Exceptions are logged and give false.
        /// </summary>
        internal static bool SetSafeScreen(bool isEnable)
        {
            try
            {
                // A setting that is missing or unreadable counts as off, because
                // ValidateIfSafeScreenIsActive returns false in those cases. So this branch also
                // covers them.
                if (!ValidateIfSafeScreenIsActive())
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe screen is currently not active.");
                    // The requested value is written as is. Calling SetSafeScreen(false) while
                    // SafeScreen is off still performs a write of false.
                    var result = SettingsExtensions.SetSetting("IPrivacy.SafeScreen", isEnable);

                    if (SettingsChangeResultEx.IsSucceeded(result))
                    {
                        PersistentSettings.IsODNotificationThroughPlugin = true;
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - SafeScreen setting in Privacy plugin is set successfully.");
                        return true;
                    }
                    else if (SettingsChangeResultEx.IsFailed(result, out var reason))
                    {
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Failed to set SafeScreen setting in Privacy plugin. Reason: {reason}");
                        return false;
                    }
                }
                else
                {
                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is currently active.");
                    // Requesting "on" while SafeScreen is already on is treated as success. The
                    // flag is left as it is.
                    if (isEnable == true)
                    {
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} is already active and continue to remain active.");
                        return true;
                    }
                    else
                    {
                        // Turning SafeScreen off from the on state writes false. A success sets
                        // the same IsODNotificationThroughPlugin flag as the enabling path.
                        var result = SettingsExtensions.SetSetting("IPrivacy.SafeScreen", false);
                        if (SettingsChangeResultEx.IsSucceeded(result))
                        {
                            PersistentSettings.IsODNotificationThroughPlugin = true;
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {ODScreenEffect.Privacy} setting in Privacy plugin is set successfully to false.");
                            return true;
                        }
                        else if (SettingsChangeResultEx.IsFailed(result, out var reason))
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Failed to set {ODScreenEffect.Privacy} setting in Privacy plugin. Reason: {reason}");
                            return false;
                        }
                        // If the result is neither succeeded nor failed, this branch reports true.
                        // The write branch above instead falls through to the final false in that
                        // case.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred while trying to set safe screen.", e);
            }
            // Reached after an exception, or when the write branch's result was neither succeeded
            // nor failed.
            return false;
        }
    }
}
