/*
 * Forwards a named proximity-sensor activity event to the UWP annunciator component through the
 * plugin's CommandRouter, logging before sending and logging if sending fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.UwpClientAnnunciator;


namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.UwpNotifications
{
    /// <summary>
    ///     Uwp Notification's class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class UwpClientNotifier
    {
       
        /// <summary>
        ///     The Logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UwpClientNotifier));

        /// <summary>
        ///     Load Notify Uwp Client.
        /// </summary>
        /// <param name="eventType">
        ///     The event to be notified.
        /// </param>
        internal static void NotifyUwpClientAnnunciator(string eventType)
        {

            _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Sending " + eventType +
                             " event to UWP Annunciator plugin.");
            try
            {

                // The event type string is sent under ProximitySensorEvent.OnActivity with an
                // empty argument list.
                Plugin<ProximitySensor>.Instance.CommandRouter.Notify<IUwpClientAnnunciator>(ProximitySensorEvent.OnActivity, eventType, new List<NotificationArgument>());
            }
            catch (Exception)
            {
                // The exception itself is not logged, only the event type, and the caller is not
                // told that sending failed.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " : Error sending event : "
                               + eventType + " to Uwp client annunciator");
            }
        }

    }
}
