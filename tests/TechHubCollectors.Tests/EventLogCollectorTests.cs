using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.EventLog.Utilities;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;
using Kind = Torritix.TechHub.Datatypes.UnexpectedShutdownEvent.Types.ShutdownType;

namespace TechHubCollectors.Tests;

[Collection(nameof(Host))]
public class EventLogCollectorTests
{
    private static readonly IDtpLog Log = DtpLog.Create("Test");

    // An event as the Windows event log gives it; data named "Name=value", or unnamed.
    private static EventLogEntry Event(string provider, int id, params string[] data) => EventLogEntry.Parse(
        $"<Event xmlns='http://schemas.microsoft.com/win/2004/08/events/event'><System><Provider Name='{provider}'/><EventID>{id}</EventID>" +
        "<Level>2</Level><TimeCreated SystemTime='2026-03-01T10:00:00.000Z'/><EventRecordID>7</EventRecordID></System><EventData>" +
        string.Concat(data.Select(d => d.Split('=') is [var n, var v] ? $"<Data Name='{n}'>{v}</Data>" : $"<Data>{d}</Data>")) + "</EventData></Event>");

    private static List<T> Handle<T>(EventLogHandler<T> handler, params EventLogEntry[] events) where T : class, Google.Protobuf.IMessage<T>, new()
    {
        var result = new Dictionary<ItemId, Tuple<T, DateTimeOffset>>();
        foreach (var e in events) handler.Handle(e, result);
        handler.Complete(result);
        return result.Values.Select(v => v.Item1).ToList();
    }

    [Fact]
    public void TheCollectorStartsBesideSystemNotificationsAndFindsNoWindowsEventLogHere()
    {
        using var host = new Host("Torritix.TechHub.Plugins.EventLog.dll");
        var collector = host.Find<EventLogCollector>();
        Assert.Equal(12, collector.GetDatatypeMetadata().Count());
        // The event log is Windows': the collection fails with the collector's message.
        Assert.Equal("Failure during the collection of Events from Windows Event Log.",
            Assert.ThrowsAny<Exception>(() => Collector.Collect<BsodEvent>(collector)).Message);
        // auditpol has not told the Process Creation policy, so no uptime yet and no error.
        Assert.Empty(Collector.Collect<OperatingSystemUptimeInfo>(collector));

        // Boot and uptime keep what they saw in the agent's store: a later pass without events still knows the start.
        var store = new DateTimePersistentStore(Log, new PersistentStore(Log));
        var boot = Event("Microsoft-Windows-Kernel-General", 12, "StartTime=2026-03-01T09:59:50.000Z");
        Assert.Equal(DateTime.Parse("2026-03-01T09:59:50Z").ToUniversalTime(), Handle(new OsBootInfoHandler(Log, default, store), boot).Single().LastStartTime.ToDateTime());
        Assert.Single(Handle(new OsBootInfoHandler(Log, default, store)));
        var uptime = new OSUptimeInfoHandler(Log, store, new AutoResetEvent(false), default);
        var info = Handle(uptime, boot, Event("Microsoft-Windows-Power-Troubleshooter", 1, "SleepTime=2026-03-01T11:00:00Z", "WakeTime=2026-03-01T12:00:00Z")).Single();
        Assert.Equal((9, 11, 12), (info.LastStartTime.ToDateTime().Hour, info.LastSleepTime.ToDateTime().Hour, info.LastWakeTime.ToDateTime().Hour));
        // Nothing new since the last pass: no item, so no change is told.
        Assert.Empty(Handle(uptime));
    }

    [Fact]
    public void CrashAndHangEventsBecomeTheirDatatypes()
    {
        var crash = Handle(new ApplicationCrashHandler(Log, default), Event("Application Error", 1000,
            "AppName=app.exe", "AppTimeStamp=5f5e1000", "ExceptionCode=c0000005", "AppPath=C:\\app.exe")).Single();
        Assert.Equal(("app.exe", 0xC0000005u, "0xc0000005", "C:\\app.exe", EventSeverityLevel.Error, 7L),
            (crash.Name, crash.ExceptionCode, crash.ExceptionString, crash.FaultingProcessName, crash.Severity, crash.OriginalRecordId));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(0x5f5e1000), crash.AppTimeStamp.ToDateTimeOffset());

        // Hang events carry their data unnamed, in order.
        var hang = Handle(new ApplicationHangHandler(Log, default), Event("Application Hang", 1002, "app.exe", "1.0", "1a2c", "0", "-1", "C:\\app.exe")).Single();
        Assert.Equal(("app.exe", "1a2c", "C:\\app.exe"), (hang.Name, hang.ProcessId, hang.ApplicationPath));
    }

    [Fact]
    public void TheBugCheckOfTheEventAndOfTheDebuggerOutputIsRead()
    {
        var bsod = Handle(new BsodHandler(Log, default), Event("Microsoft-Windows-WER-SystemErrorReporting", 1001,
            "param1=0x0000003b (0x00000000c0000005, 0xfffff80112345678, 0x0000000000000000, 0x0000000000000000)", "param2=C:\\Windows\\MEMORY.DMP", "param3=r1")).Single();
        Assert.Equal((0x3Bu, "SYSTEM_SERVICE_EXCEPTION", 0xfffff80112345678ul, "C:\\Windows\\MEMORY.DMP", "r1"),
            (bsod.BugCheckCode, bsod.BugCheckDescription, bsod.BugCheckParam2, bsod.DumpFilePath, bsod.BugCheckReportID));

        var dump = new BsodRetriever(Log).ParseBsodDumpData(
            "Child-SP          RetAddr           Call Site\nffff8a0c`1 fffff801`2 : nt!KeBugCheckEx\nffff8a0c`3 fffff801`4 : mydrv+0x1a2b\n" +
            "Bugcheck code 0000003B\nArguments 00000000`c0000005 fffff801`12345678 00000000`00000000 00000000`00000000\n");
        Assert.Equal(("mydrv", 2, 0x3Bu, 0xfffff80112345678ul), (dump.BugCheckTopDriverServiceName, dump.BugCheckStack.Count, dump.BugCheckCode, dump.BugCheckParam2));
        Assert.StartsWith("0x0000003B (0x00000000c0000005, ", dump.BugCheckString);
    }

    [Fact]
    public void OnlyBlueScreenReportsOfWindowsErrorReportingAreBsods()
    {
        string[] Report(string name) => ["0x3B_nt!Ki", "0", name, "", "0", "3b", "c0000005", "0", "0", "0", "10_0_19045", "0_0", "256_1", "", "", "a.dmp\nb.txt"];
        var wer = Handle(new WERBsodEventHandler(Log, default), Event("Windows Error Reporting", 1001, Report("BlueScreen")),
            Event("Windows Error Reporting", 1001, Report("APPCRASH"))).Single();
        Assert.Equal(("0x3B_nt!Ki", "3b", "SYSTEM_SERVICE_EXCEPTION", "10_0_19045", 2), (wer.FaultBucket, wer.BugCheckCode, wer.BugCheckDescription, wer.OSVersion, wer.AttachedFiles.Count));
    }

    [Fact]
    public void UnexpectedShutdownsAreTypedAndDegradationsTold()
    {
        Kind Type(params string[] data) => Handle(new UnexpectedShutdownHandler(Log, default), Event("Microsoft-Windows-Kernel-Power", 41, data)).Single().UnexpectedShutdownType;
        Assert.Equal([Kind.Bugcheck, Kind.HardReset, Kind.RandomRestart],
            [Type("BugcheckCode=59"), Type("BugcheckCode=0", "PowerButtonTimestamp=133000000000000000"), Type("BugcheckCode=0", "PowerButtonTimestamp=0")]);

        var degradation = Handle(new DiagnosticPerformanceHandler(Log, default), Event("Microsoft-Windows-Diagnostics-Performance", 101, "Name=x.exe", "DegradationTime=500")).Single();
        Assert.Equal((true, 500ul), (degradation.IsDegradation, degradation.DegradationTimeInMs));
        Assert.Equal("Home", Handle(new WiFiConnectHandler(Log, default), Event("Microsoft-Windows-WLAN-AutoConfig", 8001, "SSID=Home")).Single().Ssid);
    }
}
