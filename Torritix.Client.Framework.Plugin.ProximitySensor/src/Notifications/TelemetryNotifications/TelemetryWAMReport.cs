using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{

    /// <summary>
    /// TelemetryWAMReport for TelemetryNotifier
    /// </summary>
    internal sealed class TelemetryWAMReport
    {
        /// <summary>
        ///     The WAM event count.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Defines tag associated with an event.
        /// </summary>
        public string Tag { get; }

        /// <summary>
        ///     The voip provider.
        /// </summary>
        public string VoipProvider { get; }

        /// <summary>
        ///     Creates the WAM report event.
        /// </summary>
        /// <param name="voipProvider">
        ///     The voip provider.
        /// </param>
        /// <param name="count">
        ///     The WAM event count.
        /// </param>
        public TelemetryWAMReport(string voipProvider, int count)
        {
            // WAM reports share one fixed tag; the VOIP pair is what separates providers.
            Tag = "PresenceDetection-WAM";
            VoipProvider = voipProvider;
            Count = count;
        }

        /// <summary>
        ///     Converts the report to a telemetry event.
        /// </summary>
        /// <param name="event">
        ///     The notification event.
        /// </param>
        /// <returns>
        ///     The formatted event.
        /// </returns>
        public static  implicit operator ComplexEvent(TelemetryWAMReport @event)
        {
            const string numberOfTimesTagText = "NumberOfTimes";
            const string voipTagText = "VOIP";


            // The payload holds two pairs: NumberOfTimes and VOIP, in that order.
            return new ComplexEvent(
                new EventTag(@event.Tag),
                new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>(numberOfTimesTagText, @event.Count.ToString()),
                        new KeyValuePair<string, string>(voipTagText, @event.VoipProvider)
                    }
            );
        }
    }
}
