using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Torritix.Obviria.Scheduler.Storage
{
    /// <summary>
    /// Keeps the events in one XML file, one Event element each, and watches the file for changes made by other processes.
    /// </summary>
    internal sealed class EventStoreXml : IEventStore
    {
        private readonly string _File;
        private readonly FileSystemWatcher _Watcher;
        private DateTime _LastSavedUtc;

        public event DataChangedEventHandler DataChanged;

        public EventStoreXml(string file)
        {
            _File = Path.GetFullPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(_File));
            _Watcher = new FileSystemWatcher(Path.GetDirectoryName(_File), Path.GetFileName(_File))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };
            _Watcher.Changed += File_Changed;
            _Watcher.Created += File_Changed;
            _Watcher.EnableRaisingEvents = true;
        }

        public List<IScheduledEvent> LoadOrCreate()
        {
            lock (_Watcher)
            {
                if (!File.Exists(_File))
                {
                    Write(new List<IScheduledEvent>());
                }
                return XDocument.Load(_File).Root.Elements("Event").Select(Read).ToList();
            }
        }

        public void Save(List<IScheduledEvent> events)
        {
            lock (_Watcher)
            {
                Write(events);
            }
            DataChanged?.Invoke(this, new DataChangedEventArgs(ChangeSource.Local));
        }

        public void Dispose()
        {
            _Watcher.Dispose();
        }

        private void File_Changed(object sender, FileSystemEventArgs e)
        {
            lock (_Watcher)
            {
                if (!File.Exists(_File) || File.GetLastWriteTimeUtc(_File) == _LastSavedUtc)
                {
                    return;
                }
                _LastSavedUtc = File.GetLastWriteTimeUtc(_File);
            }
            DataChanged?.Invoke(this, new DataChangedEventArgs(ChangeSource.External));
        }

        private void Write(List<IScheduledEvent> events)
        {
            var temporaryFile = _File + ".tmp";
            new XDocument(new XElement("ScheduledEvents", events.Select(ToElement))).Save(temporaryFile);
            File.Move(temporaryFile, _File, true);
            _LastSavedUtc = File.GetLastWriteTimeUtc(_File);
        }

        private static XElement ToElement(IScheduledEvent scheduledEvent)
        {
            // The identifier is written in its own XML form (EventID.WriteXml).
            var eventIdDocument = new XDocument();
            using (var writer = eventIdDocument.CreateWriter())
            {
                writer.WriteStartElement("EventID");
                ((IXmlSerializable)scheduledEvent.EventID).WriteXml(writer);
                writer.WriteEndElement();
            }

            return new XElement("Event",
                new XAttribute("AppID", scheduledEvent.AppID),
                new XAttribute("RecurrenceType", scheduledEvent.RecurrenceType),
                new XAttribute("TimeOfDay", XmlConvert.ToString(scheduledEvent.TimeOfDay)),
                Optional("ExactTime", scheduledEvent.ExactTime.HasValue ? ToString(scheduledEvent.ExactTime.Value) : null),
                Optional("DayInterval", scheduledEvent.DayInterval),
                Optional("Day", scheduledEvent.Day),
                Optional("DayOfWeek", scheduledEvent.DayOfWeek),
                new XAttribute("CreatedTime", ToString(scheduledEvent.CreatedTime)),
                Optional("LastTriggeredTime", scheduledEvent.LastTriggeredTime.HasValue ? ToString(scheduledEvent.LastTriggeredTime.Value) : null),
                eventIdDocument.Root);
        }

        private static IScheduledEvent Read(XElement element)
        {
            EventID eventID = default;
            using (var reader = element.Element("EventID").CreateReader())
            {
                reader.MoveToContent();
                IXmlSerializable serializable = eventID;
                serializable.ReadXml(reader);
                eventID = (EventID)serializable;
            }

            var scheduledEvent = new ScheduledEvent
            {
                AppID = (string)element.Attribute("AppID"),
                EventID = eventID,
                RecurrenceType = Enum.Parse<RecurrenceType>((string)element.Attribute("RecurrenceType")),
                ExactTime = ToDateTime((string)element.Attribute("ExactTime")),
                DayInterval = (int?)element.Attribute("DayInterval"),
                Day = (int?)element.Attribute("Day"),
                DayOfWeek = element.Attribute("DayOfWeek") == null ? null : Enum.Parse<DayOfWeek>((string)element.Attribute("DayOfWeek")),
                CreatedTime = ToDateTime((string)element.Attribute("CreatedTime")).Value,
                LastTriggeredTime = ToDateTime((string)element.Attribute("LastTriggeredTime")),
            };
            if (scheduledEvent.RecurrenceType != RecurrenceType.OneTimeOnly)
            {
                scheduledEvent.TimeOfDay = XmlConvert.ToTimeSpan((string)element.Attribute("TimeOfDay"));
            }
            return scheduledEvent;
        }

        private static XAttribute Optional(string name, object value) => value == null ? null : new XAttribute(name, value);

        private static string ToString(DateTime value) => XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind);

        private static DateTime? ToDateTime(string value) => value == null ? null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
    }
}
