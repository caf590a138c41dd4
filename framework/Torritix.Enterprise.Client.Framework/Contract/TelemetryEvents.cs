using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.Enterprise.Client.Framework.Serialization;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry
{
    /// <summary>
    /// A telemetry event sent through ITelemetry.Send; stored as XML by the telemetry plugin until sent.
    /// </summary>
    [XmlInclude(typeof(SimpleEvent))]
    [XmlInclude(typeof(ComplexEvent))]
    [XmlInclude(typeof(ScalarEvent))]
    [XmlInclude(typeof(FileEvent))]
    [XmlInclude(typeof(FolderEvent))]
    public abstract class Event
    {
    }

    public class EventTag
    {
        public EventTag()
        {
        }

        public EventTag(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override string ToString() => Value;
    }

    public class EventValue
    {
        public EventValue()
        {
        }

        public EventValue(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    /// <summary>
    /// An event carrying only its tag.
    /// </summary>
    public class SimpleEvent : Event
    {
        public SimpleEvent()
        {
        }

        public SimpleEvent(EventTag tag)
        {
            Tag = tag;
        }

        public EventTag Tag { get; set; }
    }

    public class ComplexEvent : SimpleEvent
    {
        public ComplexEvent()
        {
        }

        public ComplexEvent(EventTag tag, List<KeyValuePair<string, string>> keyValuePairs) : base(tag)
        {
            KeyValuePairs = keyValuePairs;
        }

        [XmlIgnore]
        public List<KeyValuePair<string, string>> KeyValuePairs { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// KeyValuePairs in the form XmlSerializer writes and reads.
        /// </summary>
        [XmlArray("KeyValuePairs")]
        public SerializableKeyValuePair<string, string>[] SerializablePairs
        {
            get => KeyValuePairs?.ConvertAll(pair => new SerializableKeyValuePair<string, string>(pair.Key, pair.Value)).ToArray();
            set => KeyValuePairs = value == null ? new List<KeyValuePair<string, string>>() : new List<SerializableKeyValuePair<string, string>>(value).ConvertAll(pair => new KeyValuePair<string, string>(pair.Key, pair.Value));
        }
    }

    public class ScalarEvent : SimpleEvent
    {
        public ScalarEvent()
        {
        }

        public ScalarEvent(EventTag tag, EventValue value) : base(tag)
        {
            Value = value;
        }

        public EventValue Value { get; set; }
    }

    /// <summary>
    /// A log file to upload, with its metadata.
    /// </summary>
    public class FileEvent : Event
    {
        public FileEvent()
        {
        }

        public FileEvent(string filePath, List<SerializableKeyValuePair<string, string>> metadata)
        {
            FilePath = filePath;
            Metadata = metadata;
        }

        public string FilePath { get; set; }

        public List<SerializableKeyValuePair<string, string>> Metadata { get; set; }
    }

    /// <summary>
    /// A log folder to upload, with its metadata.
    /// </summary>
    public class FolderEvent : Event
    {
        public FolderEvent()
        {
        }

        public FolderEvent(string folderPath, List<SerializableKeyValuePair<string, string>> metadata)
        {
            FolderPath = folderPath;
            Metadata = metadata;
        }

        public string FolderPath { get; set; }

        public List<SerializableKeyValuePair<string, string>> Metadata { get; set; }
    }
}
