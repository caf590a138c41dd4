using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using Google.Protobuf;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>Reads the events a handler asks for from the Windows event log.</summary>
public interface IEventLogGetter : IDisposable
{
    /// <summary>The handler's items; a <see cref="DtpException"/> when the event log could not be read.</summary>
    IDictionary<ItemId, Tuple<T, DateTimeOffset>>? GetEventLog<T>(EventLogHandler<T> handler) where T : class, IMessage<T>, new();
}

public interface IEventLogGetterCreator
{
    IEventLogGetter Create();
}

public sealed class EventLogGetterCreator : IEventLogGetterCreator
{
    private readonly IDtpLog _log;

    public EventLogGetterCreator(IDtpLog log) => _log = log;

    public IEventLogGetter Create() => new EventLogGetter(_log);
}

/// <summary>An event log session on this computer, open while the getter lives.</summary>
public sealed class EventLogGetter : IEventLogGetter
{
    private readonly IDtpLog _log;
    private EventLogSession? _session;

    public EventLogGetter(IDtpLog log) => _log = log;

    public IDictionary<ItemId, Tuple<T, DateTimeOffset>>? GetEventLog<T>(EventLogHandler<T> handler) where T : class, IMessage<T>, new()
    {
        try
        {
            _session ??= new EventLogSession();
            var result = new Dictionary<ItemId, Tuple<T, DateTimeOffset>>();
            using var reader = new EventLogReader(new EventLogQuery(handler.LogName, PathType.LogName, handler.Query) { Session = _session });
            for (var record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
            {
                using (record)
                {
                    try
                    {
                        var entry = EventLogEntry.Parse(record.ToXml());
                        entry.Description = record.FormatDescription();
                        handler.Handle(entry, result);
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"{handler.GetType().Name}: event {record.RecordId} of {handler.LogName} skipped").Debug(ex);
                    }
                }
            }
            handler.Complete(result);
            return result;
        }
        catch (Exception ex)
        {
            _log.Error(EventLogCollector.ErrorMessage).Debug(ex);
            throw new DtpException(EventLogCollector.ErrorMessage, ex);
        }
    }

    public void Dispose() => _session?.Dispose();
}
