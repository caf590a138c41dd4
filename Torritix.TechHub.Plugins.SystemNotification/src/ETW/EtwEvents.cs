using System.Net;
using Torritix.TechHub.Plugins.SystemNotification.Events;

namespace Torritix.TechHub.Plugins.SystemNotification.ETW.Events;

/// <summary>
/// Bytes a process sent and received over one connection (the kernel TCP/IP trace).
/// </summary>
public class NetworkTraceEvent : BaseEvent
{
    public NetworkTraceEvent(int processId, string processName, IPAddress sourceAddress, IPAddress destinationAddress,
                             long sentTotalInBytes, long receivedTotalInBytes, DateTime occurrenceTime)
        : base(occurrenceTime)
    {
        ProcessId = processId;
        ProcessName = processName;
        SourceAddress = sourceAddress;
        DestinationAddress = destinationAddress;
        SentTotalInBytes = sentTotalInBytes;
        ReceivedTotalInBytes = receivedTotalInBytes;
    }

    public int ProcessId { get; }

    public string ProcessName { get; }

    public IPAddress SourceAddress { get; }

    public IPAddress DestinationAddress { get; }

    public long SentTotalInBytes { get; }

    public long ReceivedTotalInBytes { get; }

    public override string ToString() => $"{ProcessName} ({ProcessId}) {SourceAddress} -> {DestinationAddress}: sent {SentTotalInBytes}, received {ReceivedTotalInBytes}";
}

/// <summary>
/// One event of a modern-standby (sleep study) scenario, from the Kernel-Power or SleepStudy trace providers.
/// </summary>
public class SleepStudyEvent : BaseEvent
{
    /// <summary>The trace events of a scenario the collectors look for.</summary>
    public enum TarceEventId
    {
        CsEnterReason,
        CsExitReason,
        ScenarioInstanceStart,
        ScenarioInstanceStop,
        ScenarioStartReason,
        ScenarioStopReason
    }

    private readonly IReadOnlyDictionary<string, object> _payload;

    public SleepStudyEvent(string providerName, string eventName, TarceEventId traceEventId, DateTime timestamp,
                           bool isWindows11, IReadOnlyDictionary<string, object> payload)
        : base(timestamp)
    {
        ProviderName = providerName;
        EventName = eventName;
        TraceEventId = traceEventId;
        IsWindows11 = isWindows11;
        _payload = payload;
    }

    public string ProviderName { get; }

    public string EventName { get; }

    public TarceEventId TraceEventId { get; }

    public DateTime Timestamp => OccurrenceTime;

    /// <summary>Whether the events come from Windows 11, where the scenario start and stop come from the SleepStudy provider.</summary>
    public bool IsWindows11 { get; }

    /// <summary>The payload field of that name, or null when the event has none.</summary>
    public object? GetPayloadProperty(string name) => _payload.TryGetValue(name, out var value) ? value : null;
}
