using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry
{
    /// <summary>
    /// Names the kind of a telemetry event.
    /// </summary>
    public class EventTag
    {
        public EventTag(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A telemetry event: its tag and its key/value pairs.
    /// </summary>
    public class ComplexEvent : Event
    {
        public ComplexEvent()
        {
        }

        public ComplexEvent(EventTag tag, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
        {
            Tag = tag;
            KeyValuePairs = new List<KeyValuePair<string, string>>(keyValuePairs ?? new KeyValuePair<string, string>[0]);
        }

        public EventTag Tag { get; set; }

        public List<KeyValuePair<string, string>> KeyValuePairs { get; set; } = new List<KeyValuePair<string, string>>();
    }
}
