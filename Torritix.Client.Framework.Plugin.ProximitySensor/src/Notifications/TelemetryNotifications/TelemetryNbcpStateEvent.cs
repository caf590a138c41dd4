using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{
    /// <summary>
    /// Reports the starting state of one setting to a named client, under a tag derived from the
    /// setting name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class TelemetryNbcpStateEvent
    {
        /// <summary>
        /// Defines tag associated with an event
        /// </summary>
        public string Tag
        {
            get;
        }
        /// <summary>
        /// Defines whether state of NBCP or proximity sensor LID before infrastructure crash
        /// </summary>
        public bool DefaultState { get; }
        /// <summary>
        /// Defines the Client name to which plugin state is communicated to
        /// </summary>
        public string ClientName { get; }

        /// <summary>
        /// Creates the state event for the given setting.
        /// </summary>
        /// <param name="settingName">
        /// The setting whose state is reported.
        /// </param>
        /// <param name="state">
        /// The default state.
        /// </param>
        /// <param name="clientName">
        /// The client name.
        /// </param>
        public TelemetryNbcpStateEvent(SettingName settingName, bool state, string clientName)
        {
            // The enum name is used as written, so renaming a SettingName member changes the
            // telemetry tag, e.g. "UPD-NBCP-" followed by the member name.
            Tag = $"UPD-NBCP-{settingName.ToString()}";
            DefaultState = state;
            ClientName = clientName;
        }

        /// <summary>
        ///     Throws specified event to telemetry.
        /// </summary>
        /// <param name="event">
        ///     The notification event.
        /// </param>
        /// <returns>
        ///     The formatted event based on clients.
        /// </returns>
        public static implicit operator ComplexEvent(TelemetryNbcpStateEvent @event)
        {
            // The boolean is sent as a word, true as "Active" and false as "Paused", not as "True"
            // or "False".
            var defaultState = @event.DefaultState ? "Active" : "Paused";
            return new ComplexEvent(
                 new EventTag(@event.Tag),
                 new List<KeyValuePair<string, string>>
                     {
                         new KeyValuePair<string, string>("DefaultState", @defaultState),
                         new KeyValuePair<string, string>("ClientName", @event.ClientName)
                     }
             );

        }
    }
}
