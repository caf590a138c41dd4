/*
 * Chooses the localized form of an incoming notification operation for a given culture.
 * GetLocalizedNotification dispatches on the operation's source type to one private resolver per
 * kind. Each resolver searches its own per-culture dictionary on the operation: first the
 * requested culture, then its Parent, then the Parent's Parent, and finally the operation's
 * default value. The resolvers share no state; each builds a fresh NotificationOperation from the
 * chosen parameters and copies NotificationParameters and CreateDateTime across. When nothing
 * matches, every resolver except the one for new metadata notifications returns the input
 * operation itself.
 */
using System.Collections.Generic;
using System.Globalization;
using Torritix.Client.Framework.Common;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Holds no state besides the list below. Every method reads operation and locale without a
    /// null check, so both must be non-null.
    /// </summary>
    internal static class LocaleHelper
    {
        /// <summary>
        /// Lists exactly the seven source types that GetLocalizedNotification has a case for. The
        /// readonly modifier fixes the reference but not the contents, and changing this list does
        /// not change the switch, so the two must be kept in step by hand.
        /// </summary>
        public static readonly List<NotificationSourceType> LocaleSupportedOperations = new List<NotificationSourceType>
        {
            NotificationSourceType.NotificationPayload,
            NotificationSourceType.NotificationWithButtons,
            NotificationSourceType.NotificationProgressBar,
            NotificationSourceType.NotificationWithButtonsProgressBar,
            NotificationSourceType.UpdateProgressBar,
            NotificationSourceType.MetaData,
            NotificationSourceType.UpdateMetaData,
        };

        /// <summary>
        /// Loads the locale specific notification payload.
        /// If a localized payload is found for the locale or one of its parents then the corresponding resource is returned,
        /// else the default payload is used, or the original operation when none is present.
        /// </summary>
        /// <param name="operation">Operation, containing NotificationSourceType and NotificationOperationType</param>
        /// <param name="locale">Locale of choice</param>
        /// <param name="log">ILog</param>
        /// <returns>INotificationOperation, Localized if resource is localized else the same input content</returns>
        public static INotificationOperation GetLocalizedNotification(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            // Reading locale.Name here throws on a null locale before any lookup is attempted.
            log.Info($"{nameof(GetLocalizedNotification)} started, NotificationSourceType {operation.NotificationSourceType} locale {locale.Name}");
            // Starts from the unchanged input, so a source type with no case below returns the
            // operation exactly as it came in.
            INotificationOperation notificationOperation = operation;
            // Each case calls the resolver for that payload shape, and the set of cases mirrors
            // LocaleSupportedOperations.
            switch (operation.NotificationSourceType)
            {
                case NotificationSourceType.NotificationPayload:
                    notificationOperation = GetLocalizedNewNotification(operation, locale, log);
                    break;
                case NotificationSourceType.NotificationWithButtons:
                    notificationOperation = GetLocalizedNewNotificationWithButtons(operation, locale, log);
                    break;
                // New metadata notifications localize an XML payload and binding values
                // independently, unlike the other kinds, which each pick a single parameter
                // object.
                case NotificationSourceType.MetaData:
                    notificationOperation = GetLocalizedNewNotificationFromMetaData(operation, locale, log);
                    break;
                // Metadata updates only carry binding values, so only those go through the culture
                // lookup.
                case NotificationSourceType.UpdateMetaData:
                    notificationOperation = GetLocalizedUpdateFromMetaData(operation, locale, log);
                    break;
                case NotificationSourceType.NotificationProgressBar:
                    notificationOperation = GetLocalizedNewProgressBarNotification(operation, locale, log);
                    break;
                case NotificationSourceType.NotificationWithButtonsProgressBar:
                    notificationOperation = GetLocalizedNewProgressBarNotificationWithButtons(operation, locale, log);
                    break;
                case NotificationSourceType.UpdateProgressBar:
                    notificationOperation = GetLocalizedUpdateProgressBarNotification(operation, locale, log);
                    break;
                // An unlisted source type skips localization entirely and nothing beyond the entry
                // and exit lines is logged for it.
                default:
                    break;
            }

            log.Trace($"{nameof(GetLocalizedNotification)} exit");
            return notificationOperation;
        }

        /// <summary>
        /// Resolves BodyParameters for a plain payload notification. Example: for locale fr-CA the
        /// lookups try fr-CA, then fr, then the invariant culture, because each CultureInfo.Parent
        /// step goes one level up. The first key present wins and the later branches are never
        /// evaluated.
        /// </summary>
        private static NotificationOperation GetLocalizedNewNotification(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedNewNotification)} started");
            // Result used when no dictionary entry and no default exist: the input itself,
            // assigned as a NotificationOperation.
            NotificationOperation operationToSend = operation;

            // Each branch repeats the null test on the dictionary, so a missing dictionary falls
            // straight through to the default branch instead of throwing.
            if (operation.LocalizedBodyParameters != null && operation.LocalizedBodyParameters.ContainsKey(locale))
            {
                BodyParameters localizedBodyParameters = operation.LocalizedBodyParameters[locale];

                // Only the body changes. Notification parameters, duration and creation time are
                // copied from the input, so the localized copy keeps the same notification
                // identity and timing.
                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedBodyParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                // The trace names the culture that actually matched, which shows in the logs which
                // fallback level was used.
                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
            }
            else if (operation.LocalizedBodyParameters != null && operation.LocalizedBodyParameters.ContainsKey(locale.Parent))
            {
                // The Parent of a specific culture is its neutral culture, so de-AT gives de, and
                // a dictionary keyed only by language still matches regional locales.
                BodyParameters localizedBodyParameters = operation.LocalizedBodyParameters[locale.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedBodyParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
            }
            else if (operation.LocalizedBodyParameters != null && operation.LocalizedBodyParameters.ContainsKey(locale.Parent.Parent))
            {
                // The grandparent is the last ancestor tried. For de-AT it is the invariant
                // culture. For a neutral culture like de, both Parent and Parent.Parent are the
                // invariant culture, so this test repeats the previous one. Cultures with a longer
                // parent chain never reach their higher ancestors.
                BodyParameters localizedBodyParameters = operation.LocalizedBodyParameters[locale.Parent.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedBodyParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
            }
            else if (operation.DefaultBodyParameters != null)
            {
                // Reached only when none of the three cultures matched, including when the
                // dictionary itself is null. A null default leaves operationToSend as the input.
                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    operation.DefaultBodyParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                // This trace appears only on the default path. If no "resources are loaded" trace
                // appears at all, the input was returned unchanged.
                log.Trace($"{operation.NotificationParameters.PluginId}: default resources are loaded");
            }

            // Callers get either a new NotificationOperation or the input itself, so they cannot
            // rely on receiving a distinct object.
            return operationToSend;
        }

        /// <summary>
        /// Applies the same four-step chain to the buttons dictionary and its default. The chosen
        /// NewNotificationWithButtonsParameters replaces the content, while parameters, duration
        /// and creation time are carried over.
        /// </summary>
        private static NotificationOperation GetLocalizedNewNotificationWithButtons(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedNewNotificationWithButtons)} started");
            NotificationOperation operationToSend = operation;

            if (operation.LocalizedNewNotificationWithButtonsParameters != null && operation.LocalizedNewNotificationWithButtonsParameters.ContainsKey(locale))
            {
                NewNotificationWithButtonsParameters localizedNewNotificationParameters = operation.LocalizedNewNotificationWithButtonsParameters[locale];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewNotificationParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
            }
            else if (operation.LocalizedNewNotificationWithButtonsParameters != null && operation.LocalizedNewNotificationWithButtonsParameters.ContainsKey(locale.Parent))
            {
                NewNotificationWithButtonsParameters localizedNewNotificationParameters = operation.LocalizedNewNotificationWithButtonsParameters[locale.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewNotificationParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
            }
            else if (operation.LocalizedNewNotificationWithButtonsParameters != null && operation.LocalizedNewNotificationWithButtonsParameters.ContainsKey(locale.Parent.Parent))
            {
                NewNotificationWithButtonsParameters localizedNewNotificationParameters = operation.LocalizedNewNotificationWithButtonsParameters[locale.Parent.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewNotificationParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
            }
            else if (operation.DefaultNewNotificationWithButtonsParameters != null)
            {
                // A null DefaultNewNotificationWithButtonsParameters makes the method return the
                // input unchanged.
                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    operation.DefaultNewNotificationWithButtonsParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: default resources are loaded");
            }

            return operationToSend;
        }

        /// <summary>
        /// Unlike the other resolvers, this one always constructs a new operation, because the
        /// payload and the bindings are resolved separately and then combined. Example: with a
        /// payload stored only under fr and bindings stored only as defaults, locale fr-FR yields
        /// the fr payload together with the default bindings.
        /// </summary>
        private static NotificationOperation GetLocalizedNewNotificationFromMetaData(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedNewNotificationFromMetaData)} started");
            // This overload takes the payload string and the binding dictionary, and the
            // notification duration is carried over here as well.
            return new NotificationOperation(
                operation.NotificationParameters,
                GetLocalizedXMLPayload(operation, locale, log),
                operation.NotificationDuration,
                GetLocalizedBindingValues(operation, locale, log),
                operation.CreateDateTime);
        }

        /// <summary>
        /// Returns the XML for the first culture in the chain that has an entry, else
        /// DefaultXmlPayload, else string.Empty rather than null.
        /// </summary>
        private static string GetLocalizedXMLPayload(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            // Seeded with string.Empty, so the result can only be null if a dictionary entry
            // stored for a matched culture is itself null.
            string localizedXmlPayload = string.Empty;
            if (operation.LocalizedXmlPayload != null && operation.LocalizedXmlPayload.ContainsKey(locale))
            {
                localizedXmlPayload = operation.LocalizedXmlPayload[locale];
                // The trace records which culture supplied the payload. Bindings are traced
                // separately, so a single call can log two different cultures.
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedXmlPayload)} {locale.Name} found");
            }
            else if (operation.LocalizedXmlPayload != null && operation.LocalizedXmlPayload.ContainsKey(locale.Parent))
            {
                localizedXmlPayload = operation.LocalizedXmlPayload[locale.Parent];
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedXmlPayload)} {locale.Parent.Name} found");
            }
            else if (operation.LocalizedXmlPayload != null && operation.LocalizedXmlPayload.ContainsKey(locale.Parent.Parent))
            {
                localizedXmlPayload = operation.LocalizedXmlPayload[locale.Parent.Parent];
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedXmlPayload)} {locale.Parent.Parent.Name} found");
            }
            else if (operation.DefaultXmlPayload != null)
            {
                localizedXmlPayload = operation.DefaultXmlPayload;
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedXmlPayload)} default resources are loaded");
            }

            return localizedXmlPayload;
        }

        /// <summary>
        /// Follows the same chain for binding values, but falls back to null rather than an empty
        /// dictionary when nothing matches. The returned dictionary is the same instance stored on
        /// the operation, so changes to it also change the operation's own entry.
        /// </summary>
        private static Dictionary<string, string> GetLocalizedBindingValues(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            Dictionary<string, string> localizedBindingValues = null;
            if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale))
            {
                localizedBindingValues = operation.LocalizedBindValues[locale];
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedBindValues)} {locale.Name} found");
            }
            else if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent))
            {
                localizedBindingValues = operation.LocalizedBindValues[locale.Parent];
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedBindValues)} {locale.Parent.Name} found");
            }
            else if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent.Parent))
            {
                localizedBindingValues = operation.LocalizedBindValues[locale.Parent.Parent];
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedBindValues)} {locale.Parent.Parent.Name} found");
            }
            else if (operation.DefaultBindValues != null)
            {
                localizedBindingValues = operation.DefaultBindValues;
                log.Trace($"{operation.NotificationParameters.PluginId}: {nameof(operation.LocalizedBindValues)} default resources are loaded");
            }

            return localizedBindingValues;
        }

        /// <summary>
        /// Localizes an update built from metadata. Only the bindings are resolved, through the
        /// same three cultures and then the default. The three-argument constructor is used, so no
        /// duration is passed on. With no match and no default, the input is returned.
        /// </summary>
        private static NotificationOperation GetLocalizedUpdateFromMetaData(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedUpdateFromMetaData)} started");
            NotificationOperation operationToSend = operation;
            if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale))
            {
                Dictionary<string, string> localizedBindingValues = operation.LocalizedBindValues[locale];
                // Built only from the notification parameters, the chosen bindings and the
                // creation time.
                operationToSend = new NotificationOperation(
                                        operation.NotificationParameters,
                                        localizedBindingValues,
                                        operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
            }
            else if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent))
            {
                Dictionary<string, string> localizedBindingValues = operation.LocalizedBindValues[locale.Parent];
                operationToSend = new NotificationOperation(
                                        operation.NotificationParameters,
                                        localizedBindingValues,
                                        operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
            }
            else if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent.Parent))
            {
                Dictionary<string, string> localizedBindingValues = operation.LocalizedBindValues[locale.Parent.Parent];
                operationToSend = new NotificationOperation(
                                        operation.NotificationParameters,
                                        localizedBindingValues,
                                        operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
            }
            else if (operation.DefaultBindValues != null)
            {
                operationToSend = new NotificationOperation(
                                        operation.NotificationParameters,
                                        operation.DefaultBindValues,
                                        operation.CreateDateTime);
                log.Trace($"{operation.NotificationParameters.PluginId}: default resources are loaded");
            }

            return operationToSend;
        }

        /// <summary>
        /// Resolves progress bar creation through the same chain with NewProgressBarParameters,
        /// carrying the duration over as the other new-notification resolvers do.
        /// </summary>
        private static NotificationOperation GetLocalizedNewProgressBarNotification(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedNewProgressBarNotification)} started");
            NotificationOperation operationToSend = operation;

            if (operation.LocalizedNewProgressBarParameters != null && operation.LocalizedNewProgressBarParameters.ContainsKey(locale))
            {
                NewProgressBarParameters localizedNewProgressBarParameters = operation.LocalizedNewProgressBarParameters[locale];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
            }
            else if (operation.LocalizedNewProgressBarParameters != null && operation.LocalizedNewProgressBarParameters.ContainsKey(locale.Parent))
            {
                NewProgressBarParameters localizedNewProgressBarParameters = operation.LocalizedNewProgressBarParameters[locale.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
            }
            else if (operation.LocalizedNewProgressBarParameters != null && operation.LocalizedNewProgressBarParameters.ContainsKey(locale.Parent.Parent))
            {
                NewProgressBarParameters localizedNewProgressBarParameters = operation.LocalizedNewProgressBarParameters[locale.Parent.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
            }
            else if (operation.DefaultNewProgressBarParameters != null)
            {
                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    operation.DefaultNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: default resources are loaded");
            }

            return operationToSend;
        }

        /// <summary>
        /// Uses the same chain for progress bars with buttons; only the dictionary, the default and
        /// the parameter type differ from GetLocalizedNewProgressBarNotification.
        /// </summary>
        private static NotificationOperation GetLocalizedNewProgressBarNotificationWithButtons(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedNewProgressBarNotificationWithButtons)} started");
            NotificationOperation operationToSend = operation;

            if (operation.LocalizedNewProgressBarWithButtonsParameters != null && operation.LocalizedNewProgressBarWithButtonsParameters.ContainsKey(locale))
            {
                NewProgressBarWithButtonsParameters localizedNewProgressBarParameters = operation.LocalizedNewProgressBarWithButtonsParameters[locale];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
            }
            else if (operation.LocalizedNewProgressBarWithButtonsParameters != null && operation.LocalizedNewProgressBarWithButtonsParameters.ContainsKey(locale.Parent))
            {
                NewProgressBarWithButtonsParameters localizedNewProgressBarParameters = operation.LocalizedNewProgressBarWithButtonsParameters[locale.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
            }
            else if (operation.LocalizedNewProgressBarWithButtonsParameters != null && operation.LocalizedNewProgressBarWithButtonsParameters.ContainsKey(locale.Parent.Parent))
            {
                NewProgressBarWithButtonsParameters localizedNewProgressBarParameters = operation.LocalizedNewProgressBarWithButtonsParameters[locale.Parent.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedNewProgressBarParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
            }
            else if (operation.DefaultNewProgressBarWithButtonsParameters != null)
            {
                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    operation.DefaultNewProgressBarWithButtonsParameters,
                    operation.NotificationDuration,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: default resources are loaded");
            }

            return operationToSend;
        }

        /// <summary>
        /// Builds progress bar updates with the three-argument constructor, so unlike the
        /// new-notification resolvers no NotificationDuration is passed on.
        /// </summary>
        private static NotificationOperation GetLocalizedUpdateProgressBarNotification(NotificationOperationInternal operation, CultureInfo locale, ILog log)
        {
            log.Info($"{nameof(GetLocalizedUpdateProgressBarNotification)} started");
            NotificationOperation operationToSend = operation;

            if (operation.LocalizedUpdateProgressBarParameters != null && operation.LocalizedUpdateProgressBarParameters.ContainsKey(locale))
            {
                UpdateProgressBarParameters localizedUpdateProgressBarParameters = operation.LocalizedUpdateProgressBarParameters[locale];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedUpdateProgressBarParameters,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
            }
            else if (operation.LocalizedUpdateProgressBarParameters != null && operation.LocalizedUpdateProgressBarParameters.ContainsKey(locale.Parent))
            {
                UpdateProgressBarParameters localizedUpdateProgressBarParameters = operation.LocalizedUpdateProgressBarParameters[locale.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedUpdateProgressBarParameters,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
            }
            else if (operation.LocalizedUpdateProgressBarParameters != null && operation.LocalizedUpdateProgressBarParameters.ContainsKey(locale.Parent.Parent))
            {
                UpdateProgressBarParameters localizedUpdateProgressBarParameters = operation.LocalizedUpdateProgressBarParameters[locale.Parent.Parent];

                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    localizedUpdateProgressBarParameters,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
            }
            else if (operation.DefaultUpdateProgressBarParameters != null)
            {
                // The default is consulted only after all three culture lookups have missed.
                operationToSend = new NotificationOperation(
                    operation.NotificationParameters,
                    operation.DefaultUpdateProgressBarParameters,
                    operation.CreateDateTime);

                log.Trace($"{operation.NotificationParameters.PluginId}: default resources are loaded");
            }

            return operationToSend;
        }
    }
}
