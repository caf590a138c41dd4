/*
 * Wraps an Event with the backup path, timestamp and retry count that LogFileProvider tracks. The
 * attributes shape its XML record, and Retries is left out of it, so it resets on reload.
 */
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using System.Xml.Serialization;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    [XmlRoot("PlatinumEvent")]
    public class PlatinumEvent
    {
        [XmlElement("Event")]
        public Event Event { get; set; }

        [XmlIgnore]
        public int Retries { get; set; }

        [XmlElement("BackupPath")]
        public string BackupPath { get; set; }

        [XmlElement("Timestamp")]
        public string Timestamp { get; set; }

        public PlatinumEvent()
        {
        }

        public PlatinumEvent(Event @event)
        {
            Event = @event;
        }
    }
}
