using System;
using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>Application crashes: "Application Error" event 1000 of the Application log.</summary>
public sealed class ApplicationCrashHandler : EventLogHandler<ApplicationCrashEvent>
{
    public ApplicationCrashHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "Application";

    protected override string EventFilter => "Provider[@Name='Application Error'] and EventID=1000";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<ApplicationCrashEvent, DateTimeOffset>> result)
    {
        var exceptionCode = Number(e.Get("ExceptionCode", 6), hex: true);
        var appPath = NullIfEmpty(e.Get("AppPath", 10));
        var modulePath = NullIfEmpty(e.Get("ModulePath", 11));
        var app = VersionInfo(appPath);
        var module = VersionInfo(modulePath);
        Add(result, e, new ApplicationCrashEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            Name = NullIfEmpty(e.Get("AppName", 0)),
            AppVersion = NullIfEmpty(e.Get("AppVersion", 1)),
            AppTimeStamp = UnixTime(e.Get("AppTimeStamp", 2)),
            ModuleName = NullIfEmpty(e.Get("ModuleName", 3)),
            ModuleVersion = NullIfEmpty(e.Get("ModuleVersion", 4)),
            ModuleTimeStamp = UnixTime(e.Get("ModuleTimeStamp", 5)),
            ExceptionCode = (uint?)exceptionCode,
            ExceptionString = exceptionCode is { } code ? $"0x{code:x8}" : null,
            FaultOffset = NullIfEmpty(e.Get("FaultingOffset", 7)),
            ProcessId = NullIfEmpty(e.Get("ProcessId", 8)),
            AppStartTimeStamp = FileTime(e.Get("ProcessCreationTime", 9), hex: true),
            FaultingProcessName = appPath,
            FaultingProcessVersion = NullIfEmpty(app?.FileVersion),
            FaultingProcessDescription = NullIfEmpty(app?.FileDescription),
            FaultingProcessProductName = NullIfEmpty(app?.ProductName),
            FaultingProcessProductVersion = NullIfEmpty(app?.ProductVersion),
            FaultingModuleName = modulePath,
            FaultingModuleVersion = NullIfEmpty(module?.FileVersion),
            FaultingModuleDescription = NullIfEmpty(module?.FileDescription),
            FaultingModuleProductName = NullIfEmpty(module?.ProductName),
            FaultingModuleProductVersion = NullIfEmpty(module?.ProductVersion),
            ReportId = NullIfEmpty(e.Get("IntegratorReportId", 12)),
            PackageName = NullIfEmpty(e.Get("PackageFullName", 13)),
            PackageAppId = NullIfEmpty(e.Get("PackageRelativeAppId", 14)),
            EventTimeBiasInMin = Bias(e)
        });
    }

    /// <summary>A PE header time stamp: seconds since 1970 in hex.</summary>
    private static Timestamp? UnixTime(string? value)
        => Number(value, hex: true) is { } seconds ? Timestamp.FromDateTimeOffset(DateTimeOffset.FromUnixTimeSeconds((long)seconds)) : null;
}

/// <summary>Applications that stopped responding: "Application Hang" event 1002 of the Application log.</summary>
public sealed class ApplicationHangHandler : EventLogHandler<ApplicationHangEvent>
{
    public ApplicationHangHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "Application";

    protected override string EventFilter => "Provider[@Name='Application Hang'] and EventID=1002";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<ApplicationHangEvent, DateTimeOffset>> result)
    {
        var appPath = NullIfEmpty(e.Get("AppPath", 5));
        var app = VersionInfo(appPath);
        Add(result, e, new ApplicationHangEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            Name = NullIfEmpty(e.Get("AppName", 0)),
            AppVersion = NullIfEmpty(e.Get("AppVersion", 1)),
            ProcessId = NullIfEmpty(e.Get("ProcessID", 2)),
            StartTime = FileTime(e.Get("StartTime", 3), hex: true),
            TerminationTime = NullIfEmpty(e.Get("TerminationTime", 4)),
            ApplicationPath = appPath,
            ReportId = NullIfEmpty(e.Get("ReportID", 6)),
            FaultingPackageName = NullIfEmpty(e.Get("PackageFullName", 7)),
            FaultingPackageRelativeId = NullIfEmpty(e.Get("PackageRelativeAppId", 8)),
            FaultingProcessVersion = NullIfEmpty(app?.FileVersion),
            FaultingProcessDescription = NullIfEmpty(app?.FileDescription),
            FaultingProcessProductName = NullIfEmpty(app?.ProductName),
            FaultingProcessProductVersion = NullIfEmpty(app?.ProductVersion)
        });
    }
}
