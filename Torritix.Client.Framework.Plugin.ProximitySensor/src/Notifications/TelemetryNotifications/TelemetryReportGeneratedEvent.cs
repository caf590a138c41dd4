using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{
    /// <summary>
    ///     Telemetry Notification's class.
    ///     TelemetryReportGeneratedEvent for TelemetryNotifier.
    /// </summary>
    internal sealed class TelemetryReportGeneratedEvent
    {
        /// <summary>
        ///     The WAL event count.
        /// </summary>
        public uint Count { get; }

        /// <summary>
        ///     Defines tag associated with an event.
        /// </summary>
        public string Tag { get; }

        /// <summary>
        ///     Creates the WAL report event.
        /// </summary>
        /// <param name="count">
        ///     This event is sets count to JSON.
        /// </param>
        public TelemetryReportGeneratedEvent(uint count)
        {
            // The tag is fixed, so every WAL report shares one tag and is told apart only by its
            // count.
            Tag = "PresenceDetection-WAL";
            Count = count;
        }

        /// <summary>
        ///     Throws specified  event to telemetry.
        /// </summary>
        /// <param name="event">
        ///     The notification event.
        /// </param>
        /// <returns>
        ///     The formatted event.
        /// </returns>
        public static implicit operator ComplexEvent(TelemetryReportGeneratedEvent @event)
        {
            // The count is sent as its decimal text under the key "NumberOfTimes", e.g. 3 becomes
            // "3".
            const string numberOfTimesTagText = "NumberOfTimes";

            return new ComplexEvent(
                new EventTag(@event.Tag),
                new List<KeyValuePair<string, string>>
                    {new KeyValuePair<string, string>(numberOfTimesTagText, @event.Count.ToString())}
            );
        }
    }
}
