using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;


namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{
    /// <summary>
    /// Carries the look-away dimmed minutes for one reporting day, keyed by the day the last dimmed
    /// period ended.
    /// </summary>
    internal class TelemetryLADDimmedReport
    {

        public string Tag { get; }
        public int Value { get; }
        public string RecordTime { get; }

        public TelemetryLADDimmedReport(int pDimmedMinutes)
        {
            Tag = "DO-LADTelemetry";
            Value = pDimmedMinutes;
           /*Make Sure Last Timestamp is not updated befor Data collection is done*/
            RecordTime = System.Convert.ToDateTime(PersistentSettings.LADScreenDimmedLastTimeStamp).ToString("yyyy-MM-dd");
        }


        /// <summary>
        ///     Throws specified event to telemetry.
        /// </summary>
        /// <param name="event">
        ///     The notification event.
        /// </param>
        /// <returns>
        ///     The formatted event.
        /// </returns>
        public static implicit operator ComplexEvent(TelemetryLADDimmedReport @event)
        {
            // The record date is the key and the minutes are the value, e.g. ("2023-04-05", "42"),
            // unlike the other reports, which use fixed key names.
            return new ComplexEvent(
                new EventTag(@event.Tag),
                new List<KeyValuePair<string, string>>
                    {new KeyValuePair<string, string>(@event.RecordTime, @event.Value.ToString())});
        }
    }
}
