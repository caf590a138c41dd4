using System;
using System.Collections.Generic;
using System.Threading;
using Google.Protobuf.WellKnownTypes;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.EventLog.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>
/// Boot, shutdown, standby and their degradations as Windows measures them: the Diagnostics-Performance log
/// (events 100, 200, 300 ... and the degradation events beside them).
/// </summary>
public sealed class DiagnosticPerformanceHandler : EventLogHandler<DiagnosticPerformanceEvent>
{
    public DiagnosticPerformanceHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "Microsoft-Windows-Diagnostics-Performance/Operational";

    protected override string EventFilter => "Provider[@Name='Microsoft-Windows-Diagnostics-Performance']";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<DiagnosticPerformanceEvent, DateTimeOffset>> result)
        => Add(result, e, new DiagnosticPerformanceEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            EventID = e.EventId,
            EventDescription = NullIfEmpty(e.Description),
            StartTime = XmlTime(e.Get("BootStartTime") ?? e.Get("ShutdownStartTime") ?? e.Get("StandbyStartTime") ?? e.Get("StartTime")),
            DiagnosticsName = NullIfEmpty(e.Get("Name")),
            DiagnosticsFriendlyName = NullIfEmpty(e.Get("FriendlyName")),
            DiagnosticsVersion = NullIfEmpty(e.Get("Version")),
            TotalTimeInMs = Number(e.Get("TotalTime")),
            DurationInMs = Number(e.Get("BootTime") ?? e.Get("ShutdownTime") ?? e.Get("StandbyTime")),
            // The 100, 200, 300 ... events are the measurements; the others name what degraded them.
            IsDegradation = e.EventId % 100 != 0,
            DegradationTimeInMs = Number(e.Get("DegradationTime"))
        });
}

/// <summary>Restarts without a clean shutdown: Kernel-Power event 41 of the System log.</summary>
public sealed class UnexpectedShutdownHandler : EventLogHandler<UnexpectedShutdownEvent>
{
    public UnexpectedShutdownHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "System";

    protected override string EventFilter => "Provider[@Name='Microsoft-Windows-Kernel-Power'] and EventID=41";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<UnexpectedShutdownEvent, DateTimeOffset>> result)
    {
        var code = (uint?)Number(e.Get("BugcheckCode"));
        var powerButton = FileTime(e.Get("PowerButtonTimestamp"));
        var bootAppStatus = (uint?)Number(e.Get("BootAppStatus"));
        Add(result, e, new UnexpectedShutdownEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            BugcheckCode = code,
            BugcheckCodeString = code is > 0 ? BugCheckCodes.GetErrorString(code.Value) : null,
            BugcheckParameter1 = NullIfEmpty(e.Get("BugcheckParameter1")),
            BugcheckParameter2 = NullIfEmpty(e.Get("BugcheckParameter2")),
            BugcheckParameter3 = NullIfEmpty(e.Get("BugcheckParameter3")),
            BugcheckParameter4 = NullIfEmpty(e.Get("BugcheckParameter4")),
            SleepInProgress = (uint?)Number(e.Get("SleepInProgress")),
            PowerButtonTimestamp = powerButton,
            BootAppStatus = bootAppStatus,
            BootAppStatusString = bootAppStatus is { } s ? $"0x{s:X8}" : null,
            Checkpoint = (uint?)Number(e.Get("Checkpoint")),
            ConnectedStandbyInProgress = bool.TryParse(e.Get("ConnectedStandbyInProgress"), out var cs) ? cs : null,
            SystemSleepTransitionsToOn = (uint?)Number(e.Get("SystemSleepTransitionsToOn")),
            CsEntryScenarioInstanceId = (uint?)Number(e.Get("CsEntryScenarioInstanceId")),
            BugCheckInfoFromEfi = bool.TryParse(e.Get("BugcheckInfoFromEFI"), out var efi) ? efi : null,
            CheckpointStatus = (uint?)Number(e.Get("CheckpointStatus")),
            EventTimeBiasInMin = Bias(e),
            // A bug check code tells a crash; a power button press without one tells a forced power off.
            UnexpectedShutdownType = code is > 0 ? UnexpectedShutdownEvent.Types.ShutdownType.Bugcheck
                : powerButton != null ? UnexpectedShutdownEvent.Types.ShutdownType.HardReset
                : UnexpectedShutdownEvent.Types.ShutdownType.RandomRestart,
            Name = e.Provider,
            Description = NullIfEmpty(e.Description)
        });
    }
}

/// <summary>The last OS start: Kernel-General event 12 of the System log; the last one seen is kept in the store.</summary>
public sealed class OsBootInfoHandler : EventLogHandler<OsBootInfo>
{
    private const string LastStartTimeKey = "OsBootInfoLastStartTime";
    private readonly DateTimePersistentStore _store;
    private OsBootInfo? _last;

    public OsBootInfoHandler(IDtpLog log, DateTime collectedFromTime, DateTimePersistentStore store) : base(log, collectedFromTime)
        => _store = store;

    public override string LogName => "System";

    protected override string EventFilter => "Provider[@Name='Microsoft-Windows-Kernel-General'] and EventID=12";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<OsBootInfo, DateTimeOffset>> result)
        => _last = new OsBootInfo { LastStartTime = XmlTime(e.Get("StartTime")) ?? Time(e), Name = e.Provider, Description = NullIfEmpty(e.Description) };

    public override void Complete(IDictionary<ItemId, Tuple<OsBootInfo, DateTimeOffset>> result)
    {
        if (_last != null)
        {
            _store.SetTimeInfo(LastStartTimeKey, _last.LastStartTime.ToDateTime());
        }
        else if (_store.GetTimeInfo(LastStartTimeKey) is var stored && stored != DateTime.MinValue)
        {
            _last = new OsBootInfo { LastStartTime = Timestamp.FromDateTime(DateTime.SpecifyKind(stored, DateTimeKind.Utc)) };
        }
        if (_last != null)
        {
            result[new ItemId("OsBootInfo_0")] = Tuple.Create(_last, new DateTimeOffset(_last.LastStartTime.ToDateTime()));
        }
    }
}

/// <summary>
/// The last restart and shutdown a process or user asked for: User32 event 1074 of the System log (its data: process,
/// computer, reason, reason code, shutdown type, comment, user); the last times seen are kept in the store.
/// </summary>
public sealed class OsRestartShutdownInfoHandler : EventLogHandler<OsRestartShutdownInfo>
{
    private const string LastRestartTimeKey = "OsRestartShutdownInfoLastRestartTime";
    private const string LastShutdownTimeKey = "OsRestartShutdownInfoLastShutdownTime";
    private readonly DateTimePersistentStore _store;
    private OsRestartShutdownInfo? _last;

    public OsRestartShutdownInfoHandler(IDtpLog log, DateTime collectedFromTime, DateTimePersistentStore store) : base(log, collectedFromTime)
        => _store = store;

    public override string LogName => "System";

    protected override string EventFilter => "Provider[@Name='User32'] and EventID=1074";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<OsRestartShutdownInfo, DateTimeOffset>> result)
    {
        var restart = string.Equals(e.Get("param5", 4), "restart", StringComparison.OrdinalIgnoreCase);
        _store.SetTimeInfo(restart ? LastRestartTimeKey : LastShutdownTimeKey, e.TimeCreated);
        _last = new OsRestartShutdownInfo { Name = NullIfEmpty(e.Get("param1", 0)), Description = NullIfEmpty(e.Get("param3", 2)) };
    }

    public override void Complete(IDictionary<ItemId, Tuple<OsRestartShutdownInfo, DateTimeOffset>> result)
    {
        var info = _last ?? new OsRestartShutdownInfo();
        info.LastRestartTime = Stored(LastRestartTimeKey);
        info.LastShutdownTime = Stored(LastShutdownTimeKey);
        if (info.LastRestartTime != null || info.LastShutdownTime != null)
        {
            result[new ItemId("OsRestartShutdownInfo_0")] = Tuple.Create(info, DateTimeOffset.UtcNow);
        }
    }

    private Timestamp? Stored(string key)
        => _store.GetTimeInfo(key) is var time && time != DateTime.MinValue ? Timestamp.FromDateTime(time.ToUniversalTime()) : null;
}

/// <summary>
/// The OS uptime: its last start (Kernel-General event 12) and its last sleep and wake (Power-Troubleshooter event 1)
/// of the System log. An item comes only when a new start or wake was logged; the times seen are kept in the store.
/// </summary>
public sealed class OSUptimeInfoHandler : EventLogHandler<OperatingSystemUptimeInfo>
{
    private const string LastStartTimeKey = "OSUptimeInfoLastStartTime";
    private const string LastSleepTimeKey = "OSUptimeInfoLastSleepTime";
    private const string LastWakeTimeKey = "OSUptimeInfoLastWakeTime";
    private readonly DateTimePersistentStore _store;
    private readonly CancellationToken _cancellationToken;
    private bool _changed;

    public OSUptimeInfoHandler(IDtpLog log, DateTimePersistentStore store, AutoResetEvent signal, CancellationToken cancellationToken)
        : base(log, DateTime.UtcNow)
    {
        _store = store;
        _cancellationToken = cancellationToken;
    }

    public override string LogName => "System";

    protected override string EventFilter
        => "(Provider[@Name='Microsoft-Windows-Kernel-General'] and EventID=12) or (Provider[@Name='Microsoft-Windows-Power-Troubleshooter'] and EventID=1)";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<OperatingSystemUptimeInfo, DateTimeOffset>> result)
    {
        _cancellationToken.ThrowIfCancellationRequested();
        if (e.EventId == 12)
        {
            Store(LastStartTimeKey, XmlTime(e.Get("StartTime")) ?? Time(e));
        }
        else if (XmlTime(e.Get("WakeTime")) is { } wake)
        {
            Store(LastSleepTimeKey, XmlTime(e.Get("SleepTime")));
            Store(LastWakeTimeKey, wake);
        }
        _changed = true;
    }

    public override void Complete(IDictionary<ItemId, Tuple<OperatingSystemUptimeInfo, DateTimeOffset>> result)
    {
        if (!_changed) return;
        _changed = false;
        result[new ItemId("OperatingSystemUptimeInfo_0")] = Tuple.Create(new OperatingSystemUptimeInfo
        {
            LastStartTime = Stored(LastStartTimeKey),
            LastSleepTime = Stored(LastSleepTimeKey),
            LastWakeTime = Stored(LastWakeTimeKey)
        }, DateTimeOffset.UtcNow);
    }

    private void Store(string key, Timestamp? time)
    {
        if (time != null) _store.SetTimeInfo(key, time.ToDateTime());
    }

    private Timestamp? Stored(string key)
        => _store.GetTimeInfo(key) is var time && time != DateTime.MinValue ? Timestamp.FromDateTime(time.ToUniversalTime()) : null;
}
