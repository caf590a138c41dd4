using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>
/// Reads one kind of event of a Windows event log into datatype <typeparamref name="T"/>: names the log and the events
/// (from <see cref="_collectedFromTime"/> on) and turns each event into an item.
/// </summary>
public abstract class EventLogHandler<T> where T : class, IMessage<T>, new()
{
    protected readonly IDtpLog _log;

    /// <summary>Events logged at or after this time are read.</summary>
    internal DateTime _collectedFromTime;

    protected EventLogHandler(IDtpLog log, DateTime collectedFromTime)
    {
        _log = log;
        _collectedFromTime = collectedFromTime;
    }

    /// <summary>The event log (channel) the events are in.</summary>
    public abstract string LogName { get; }

    /// <summary>XPath condition on an event's System part that selects the handler's events.</summary>
    protected abstract string EventFilter { get; }

    /// <summary>The event log query: the handler's events logged since <see cref="_collectedFromTime"/>.</summary>
    public string Query
        => $"*[System[({EventFilter}) and TimeCreated[@SystemTime>='{_collectedFromTime.ToUniversalTime():yyyy-MM-ddTHH:mm:ss.fffZ}']]]";

    /// <summary>Adds what the event gives to <paramref name="result"/>.</summary>
    public abstract void Handle(EventLogEntry entry, IDictionary<ItemId, Tuple<T, DateTimeOffset>> result);

    /// <summary>Called once all events were handled.</summary>
    public virtual void Complete(IDictionary<ItemId, Tuple<T, DateTimeOffset>> result)
    {
    }

    /// <summary>The event's item, named after the datatype and the event's record id.</summary>
    protected static void Add(IDictionary<ItemId, Tuple<T, DateTimeOffset>> result, EventLogEntry entry, T data)
        => result[new ItemId($"{typeof(T).Name}_{entry.RecordId}")] = Tuple.Create(data, new DateTimeOffset(entry.TimeCreated));

    protected static Timestamp Time(EventLogEntry entry) => Timestamp.FromDateTime(entry.TimeCreated);

    protected static EventSeverityLevel Severity(EventLogEntry entry) => (EventSeverityLevel)entry.Level;

    /// <summary>Minutes to add to the local time of the event to get UTC (the Windows time zone bias).</summary>
    protected static int Bias(EventLogEntry entry) => -(int)TimeZoneInfo.Local.GetUtcOffset(entry.TimeCreated).TotalMinutes;

    protected static string? NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;

    /// <summary>A number written in hex ("0x1A" or "1a") when <paramref name="hex"/>, else in decimal.</summary>
    protected static ulong? Number(string? value, bool hex = false)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        value = value.Trim();
        if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            value = value[2..];
            hex = true;
        }
        return ulong.TryParse(value, hex ? NumberStyles.HexNumber : NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;
    }

    /// <summary>A FILETIME value (UTC); null when zero or missing.</summary>
    protected static Timestamp? FileTime(string? value, bool hex = false)
        => Number(value, hex) is { } n and > 0 ? Timestamp.FromDateTime(DateTime.FromFileTimeUtc((long)n)) : null;

    /// <summary>An xs:dateTime value, as UTC.</summary>
    protected static Timestamp? XmlTime(string? value)
        => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t)
            ? Timestamp.FromDateTime(t) : null;

    /// <summary>The version resource of a file on disk; null when the file is not there.</summary>
    protected static FileVersionInfo? VersionInfo(string? path)
    {
        try
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? FileVersionInfo.GetVersionInfo(path) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
