using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{
    /// <summary>
    ///     Telemetry Notification's class.
    /// </summary>
    internal sealed class TelemetryNbcpOsdEvent
    {
        /// <summary>
        ///     The Action.
        /// </summary>
        public string Action { get; }

        /// <summary>
        ///     The FriendlyName.
        /// </summary>
        public string FriendlyName { get; }

        /// <summary>
        /// Defines tag associated with an event
        /// </summary>
        public string Tag { get; }

        /// <summary>
        ///     The Statistics.
        /// </summary>
        /// <param name="friendlyName">
        ///     This event is sets friendly_name to JSON.
        /// </param>
        /// <param name="action">
        ///     This event is sets action to JSON.
        /// </param>
        public TelemetryNbcpOsdEvent(string friendlyName,string action)
        {
            // The tag changes with each toast name, e.g. friendly name "Onlooker" gives tag
            // "DO-Toast-Onlooker", so every toast kind reports under its own tag.
            Tag = "DO-Toast-" + friendlyName;
            FriendlyName = friendlyName;
            Action = action;
        }

       

        /// <summary>
        ///     Converts TelemetryNbcpOsdEvent  to ComplextEvent.
        /// </summary>
        /// <param name="event">
        ///     The notification event.
        /// </param>
        /// <returns>
        ///     The formatted event based on given friend name and its action.
        /// </returns>
        public static implicit operator ComplexEvent(TelemetryNbcpOsdEvent @event)
        {
            // State is always "Surfaced"; this event carries no other state.
            const string stateName = "State";
            const string stateValue = "Surfaced";
            const string friendlyName = "FriendlyName";
            const string action = "Action";

            // The payload holds three pairs in this order: FriendlyName, State and Action.
            return new ComplexEvent(
               new EventTag(@event.Tag),
               new List<KeyValuePair<string, string>>
               {
                         new KeyValuePair<string, string>(friendlyName, @event.FriendlyName),
                         new KeyValuePair<string, string>(stateName, stateValue),
                         new KeyValuePair<string, string>(action, @event.Action),
               }
           );

        }
    }
}
