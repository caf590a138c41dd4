using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.EventLog.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>
/// The system's reports of a reboot from a bug check: WER-SystemErrorReporting event 1001 of the System log, whose
/// data are the bug check ("0x0000003b (0x..., 0x..., 0x..., 0x...)"), the dump file and the report id.
/// </summary>
public abstract class BugCheckEventHandler<T> : EventLogHandler<T> where T : class, Google.Protobuf.IMessage<T>, new()
{
    protected BugCheckEventHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "System";

    protected override string EventFilter => "Provider[@Name='Microsoft-Windows-WER-SystemErrorReporting'] and EventID=1001";

    /// <summary>The code and the four parameters of the bug check text.</summary>
    protected static (uint? Code, ulong?[] Params) BugCheck(string? text)
    {
        var open = text?.IndexOf('(') ?? -1;
        var code = Number(open < 0 ? text : text![..open]);
        var args = open < 0 ? [] : text![(open + 1)..].TrimEnd(')', ' ').Split(',').Select(p => Number(p)).ToArray();
        return ((uint?)code, args.Length == 4 ? args : new ulong?[4]);
    }
}

public sealed class BsodHandler : BugCheckEventHandler<BsodEvent>
{
    public BsodHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<BsodEvent, DateTimeOffset>> result)
    {
        var text = e.Get("param1", 0);
        var (code, args) = BugCheck(text);
        Add(result, e, new BsodEvent
        {
            BugCheckTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            BugCheckCode = code,
            BugCheckDescription = code is { } c ? BugCheckCodes.GetErrorString(c) : null,
            BugCheckParam1 = args[0],
            BugCheckParam2 = args[1],
            BugCheckParam3 = args[2],
            BugCheckParam4 = args[3],
            BugCheckString = NullIfEmpty(text),
            DumpFilePath = NullIfEmpty(e.Get("param2", 1)),
            BugCheckReportID = NullIfEmpty(e.Get("param3", 2))
        });
    }
}

public sealed class BsodEventListHandler : BugCheckEventHandler<BsodEventList>
{
    public BsodEventListHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<BsodEventList, DateTimeOffset>> result)
    {
        var text = e.Get("param1", 0);
        var (code, args) = BugCheck(text);
        Add(result, e, new BsodEventList
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            BugCheckCode = code,
            BugCheckDescription = code is { } c ? BugCheckCodes.GetErrorString(c) : null,
            BugCheckParam1 = args[0],
            BugCheckParam2 = args[1],
            BugCheckParam3 = args[2],
            BugCheckParam4 = args[3],
            BugCheckString = NullIfEmpty(text),
            DumpFilePath = NullIfEmpty(e.Get("param2", 1)),
            BugCheckReportID = NullIfEmpty(e.Get("param3", 2))
        });
    }
}

/// <summary>
/// Windows Error Reporting's "BlueScreen" reports: event 1001 of the Application log. Its data come in order: bucket,
/// bucket type, event name, response, cab id, P1..P10 (bug check code, its four parameters, OS version, service pack,
/// product, P9, P10), attached files, their location, analysis symbol, rechecking, report id, report status, hashed
/// bucket, cab guid.
/// </summary>
public sealed class WERBsodEventHandler : EventLogHandler<WERBsodEvent>
{
    private const string BlueScreen = "BlueScreen";

    public WERBsodEventHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "Application";

    protected override string EventFilter => "Provider[@Name='Windows Error Reporting'] and EventID=1001";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<WERBsodEvent, DateTimeOffset>> result)
    {
        if (e.Get("EventName", 2) != BlueScreen) return;

        var code = Number(e.Get("P1", 5), hex: true);
        var item = new WERBsodEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            FaultBucket = NullIfEmpty(e.Get("Bucket", 0)),
            BucketType = NullIfEmpty(e.Get("BucketType", 1)),
            EventName = BlueScreen,
            Response = NullIfEmpty(e.Get("Response", 3)),
            CabId = NullIfEmpty(e.Get("CabId", 4)),
            BugCheckCode = NullIfEmpty(e.Get("P1", 5)),
            BugCheckParam1 = NullIfEmpty(e.Get("P2", 6)),
            BugCheckParam2 = NullIfEmpty(e.Get("P3", 7)),
            BugCheckParam3 = NullIfEmpty(e.Get("P4", 8)),
            BugCheckParam4 = NullIfEmpty(e.Get("P5", 9)),
            OSVersion = NullIfEmpty(e.Get("P6", 10)),
            ServicePack = NullIfEmpty(e.Get("P7", 11)),
            Product = NullIfEmpty(e.Get("P8", 12)),
            P9 = NullIfEmpty(e.Get("P9", 13)),
            P10 = NullIfEmpty(e.Get("P10", 14)),
            AttachedFilesLocation = NullIfEmpty(e.Get("AttachedFilesLocation", 16)),
            AnalysisSymbol = NullIfEmpty(e.Get("AnalysisSymbol", 17)),
            RecheckingForSolution = NullIfEmpty(e.Get("Rechecking", 18)),
            ReportId = NullIfEmpty(e.Get("ReportId", 19)),
            ReportStatus = NullIfEmpty(e.Get("ReportStatus", 20)),
            HashedBucket = NullIfEmpty(e.Get("HashedBucket", 21)),
            CabGuid = NullIfEmpty(e.Get("CabGuid", 22)),
            BugCheckDescription = code is { } c ? BugCheckCodes.GetErrorString((uint)c) : null
        };
        item.AttachedFiles.AddRange((e.Get("AttachedFiles", 15) ?? string.Empty)
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        Add(result, e, item);
    }
}
