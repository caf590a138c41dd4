/*
 * Reports proximity-sensor setting changes to the client UI through the plugin's annunciator. The
 * first overload turns one setting change into a one-item list and passes it to the second
 * overload. The second overload wraps the list in a single message tagged with the
 * IProximitySensor contract type, sends it through the annunciator held by the plugin singleton,
 * and logs the send result. Neither overload lets an exception reach the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using SettingsName = Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications
{
    [ExcludeFromCodeCoverage]
    internal sealed class AnnunciatorNotifications
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AnnunciatorNotifications));

        /// <summary>
        /// Convenience path for a single change: the setting name is wrapped in a SettingsName, and
        /// both values are reduced to strings before the list overload sends them.
        /// </summary>
        internal static void SendAnnunciatorMessages(string settingName, object fromValue, object toValue)
        {
            var changedSettingsName = new SettingsName(settingName);
            // A null old or new value becomes an empty string, so a setting that goes from null to
            // 5 is reported as "" to "5" rather than failing.
            var singleSettingsChanged = new ChangedSettings(changedSettingsName, fromValue?.ToString() ?? string.Empty, toValue?.ToString() ?? string.Empty);

            var charmChanges = new List<ChangedSettings>
            {
                singleSettingsChanged
            };

            SendAnnunciatorMessages(charmChanges);
        }

        internal static void SendAnnunciatorMessages(List<ChangedSettings> changes)
        {
            try
            {
                // Every change in the list goes out in this one message, so the UI receives a
                // batch rather than one message per setting.
                var changedSettingsMessage = new SettingsChangedMessage(typeof(IProximitySensor), changes);
                var result = Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.clientAnnunciator.SendMessage(changedSettingsMessage);
                switch (result)
                {
                    case SendMessageResult.Success:
                        // Only the success log lists the setting names, joined with commas, so
                        // changes named A and B log as "A, B".
                        var changesSettings = string.Join(", ", changes.Select(x => x.Name));
                        _Logger.Info(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Success - Message is sent to UI for " + changesSettings + " value change.");
                        break;
                    case SendMessageResult.NoListeners:
                        _Logger.Info(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - No message is sent to UI as there are no active listeners.");
                        break;
                    case SendMessageResult.SendFailure:
                        _Logger.Error(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - No message is sent to UI as a failure occurred when trying to communicate to client.");
                        break;
                    case SendMessageResult.DispatchError:
                        _Logger.Error(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - No message is sent to UI as failed to dispatch by client.");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures while building or sending are only logged here, so callers carry on as
                // if the notification had been attempted.
                _Logger.Error("Exception occurred in SendAnnunciatorMessages() method.", ex);
            }
        }
    }
}
