/*
 * Handles activation of a toast notification by turning the activation arguments and user input
 * into a UserAction and raising NotificationClicked. The arguments must carry the toast, plugin
 * and strategy ids. Activations whose strategy id differs from this plugin's are ignored. Every
 * exception is caught and logged, so an activation never throws to its caller.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.UX.WPF.Notification.Interfaces;
using Microsoft;
using BELVEDOR.Common.Extensions;
using BELVEDOR.Manager.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BELVEDOR.Systray.NotificationPlugin
{
    //NotificationOpActivationStrategy class
    internal class NotificationOpActivationStrategy : INotificationOpActivationStrategy, IToastNotificationStrategy
    {
        //Private data members
        private const string PluginId = "pluginid";
        /// <summary>
        /// Argument keys are matched exactly and case-sensitively, because the dictionary below
        /// uses the default string comparer.
        /// </summary>
        private const string StrategyId = "strategyId";
        private const string ToastId = "toastGuid";
        private readonly ILog _log;
        public event EventHandler<UserAction>? NotificationClicked;
        /// <summary>
        /// Serializes whole activations, from reading the ids to raising the event, when several
        /// arrive at once.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        public NotificationOpActivationStrategy(ILog log)
        {
            Requires.NotNull(log, nameof(log));
            _log = log;
        }

        /// <summary>
        /// OnActivated
        /// </summary>
        /// <param name="args"></param>
        /// <param name="userInput"></param>
        public void OnActivated(IEnumerable<KeyValuePair<string, string>>? args,
            IEnumerable<KeyValuePair<string, object>>? userInput)
        {
            _log.Info("OnActivated started");
            try
            {
                if (args == null || userInput == null) { return; }

                // ToDictionary throws on a duplicate key; the catch below logs this and the
                // activation is dropped.
                var dict = args!.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                // Each user-input value is serialized to JSON text, so the string yes, for
                // example, becomes "yes" with its quotes.
                Dictionary<string, string>? userInputStrDetails = userInput!.ToDictionary(kvp => kvp.Key, kvp => JsonConvert.SerializeObject(kvp.Value));

                if (dict == null || userInputStrDetails == null)
                {
                    return;
                }

                lock (_lock)
                {
                    dict.TryGetValue(ToastId, out string? toastGuid);
                    dict.TryGetValue(PluginId, out string? pluginGuid);
                    dict.TryGetValue(StrategyId, out string? strategyGuid);

                    // A missing id throws here and goes to the catch below instead of reaching
                    // subscribers.
                    Requires.NotNull(toastGuid, ToastId);
                    Requires.NotNull(pluginGuid, nameof(pluginGuid));
                    // In the check below, Guid.Parse followed by ToString puts the incoming id in
                    // lowercase hyphenated form before the case-insensitive compare, so braces or
                    // letter case do not cause a mismatch; text that is not a GUID throws.
                    Requires.NotNull(strategyGuid, nameof(strategyGuid));

                    //Validate the strategyId in the Send Toast request.
                    if (!string.Equals(SystrayNotificationPlugin.StrategyId.ToString(), Guid.Parse(strategyGuid).ToString(),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        _log.Trace($"OnActivated Unexpected StrategyId: {strategyGuid}, ignoring the request");
                        return;
                    }

                    Dictionary<string, string> userInputDetails = new Dictionary<string, string>();
                    // Copies every argument except blank keys and the three id keys; Add cannot
                    // hit a duplicate, because ToDictionary has already shown the keys to be
                    // unique.
                    foreach (var item in args)
                    {
                        if (!string.IsNullOrWhiteSpace(item.Key))
                        {
                            if (!item.Key.In(new[] { ToastId, StrategyId, PluginId }))
                            {
                                _log.Trace($"{nameof(OnActivated)}: Added {item.Key}, {item.Value} for {pluginGuid}");
                                userInputDetails.Add(item.Key, item.Value);
                            }
                        }
                    }

                    // Guid.Parse throws FormatException for a plugin or toast id that is not GUID
                    // text, and the catch logs it.
                    UserAction userAction = new UserAction(Guid.Parse(pluginGuid), Guid.Parse(toastGuid),
                                                            SystrayNotificationPlugin.Sid, userInputDetails, userInputStrDetails);

                    if (NotificationClicked == null)
                    {
                        _log.Trace("NotificationClicked is null");
                        return;
                    }

                    NotificationClicked?.AsyncFireAndForget(this, userAction, CancellationToken.None, _log);
                }
            }
            catch (Exception ex)
            {
                // Nothing is rethrown, so a failed activation shows only in the log.
                string exceptionMessage = "OnActivated failed: " + ex.Message;
                _log.Error(ex, exceptionMessage);
            }
        }
    }
}
