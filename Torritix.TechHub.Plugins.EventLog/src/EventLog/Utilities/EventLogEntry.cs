using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>One event of a Windows event log, read from its XML: the System part and the event's data values.</summary>
public sealed class EventLogEntry
{
    private static readonly XNamespace Ns = "http://schemas.microsoft.com/win/2004/08/events/event";

    public string Provider { get; private init; } = string.Empty;
    public int EventId { get; private init; }
    public byte Level { get; private init; }
    public long RecordId { get; private init; }
    /// <summary>When the event was logged, in UTC.</summary>
    public DateTime TimeCreated { get; private init; }
    /// <summary>The event's rendered message, where the log gives one.</summary>
    public string? Description { get; set; }

    private Dictionary<string, string> _named = new();
    private List<string> _values = new();

    /// <summary>The value named <paramref name="name"/>, else the one at <paramref name="index"/> (events whose data is unnamed).</summary>
    public string? Get(string name, int index = -1)
        => _named.TryGetValue(name, out var value) ? value : index >= 0 && index < _values.Count ? _values[index] : null;

    public static EventLogEntry Parse(string xml)
    {
        var root = XElement.Parse(xml);
        var system = root.Element(Ns + "System")!;
        // EventData/Data values, named or in order; UserData carries its values as elements.
        var data = root.Elements().Where(e => e.Name != Ns + "System")
            .SelectMany(e => e.Name == Ns + "EventData" ? e.Elements(Ns + "Data") : e.Descendants().Where(d => !d.HasElements)).ToList();
        return new EventLogEntry
        {
            Provider = (string?)system.Element(Ns + "Provider")?.Attribute("Name") ?? string.Empty,
            EventId = (int?)system.Element(Ns + "EventID") ?? 0,
            Level = (byte?)(int?)system.Element(Ns + "Level") ?? 0,
            RecordId = (long?)system.Element(Ns + "EventRecordID") ?? 0,
            TimeCreated = DateTime.Parse((string)system.Element(Ns + "TimeCreated")!.Attribute("SystemTime")!, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            _named = data.Where(d => d.Attribute("Name") != null || d.Name != Ns + "Data")
                .GroupBy(d => (string?)d.Attribute("Name") ?? d.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value),
            _values = data.Select(d => d.Value).ToList()
        };
    }
}
