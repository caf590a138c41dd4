using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.SystemNotification.ETW.Events;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Google.Protobuf;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;
using Xunit;
using SnsEffectivePowerModeEvent = Torritix.TechHub.Plugins.SystemNotification.Events.EffectivePowerModeEvent;

namespace TechHubCollectors.Tests;

public class PowerManagementTests
{
    private static List<T> Collect<T>(PowerManagementCollector collector) where T : IMessage<T>, IMetadataProvider<CollectionDatatypeMetadata>, new()
        => Collector.Collect<T>(collector);

    [Fact]
    public void PowerEventsOfTheNotificationPluginBecomePowerDatatypes()
    {
        using var host = new Host("Torritix.TechHub.Plugins.PowerManagement.dll");
        var collector = host.Find<PowerManagementCollector>();
        Assert.Empty(Collect<PowerSource>(collector));

        host.Raise(new AcDcPowerSourceEvent(AcDcPowerSourceEvent.SystemPowerCondition.Dc, DateTime.UtcNow));
        Assert.Equal(PowerStatus.Disconnected, Assert.Single(Collect<PowerSource>(collector)).State);
        Assert.Equal(PowerStatus.Disconnected, Assert.Single(Collect<PowerSourceChangeEvent>(collector)).StateChange);
        Assert.Empty(Collect<PowerSourceChangeEvent>(collector));

        host.Raise(new PowerModeChangedEvent(PowerModeChangedEvent.PowerMode.StatusChange, DateTime.UtcNow));
        host.Raise(new PowerModeChangedEvent(PowerModeChangedEvent.PowerMode.Suspend, DateTime.UtcNow));
        Assert.Equal(SuspendResumeEventType.Suspend, Assert.Single(Collect<SuspendResumeEvent>(collector)).Type);

        host.Raise(new SnsEffectivePowerModeEvent(EFFECTIVE_POWER_MODE.EffectivePowerModeGameMode, DateTime.UtcNow));
        Assert.Equal(EffectivePowerMode.GameMode, Assert.Single(Collect<Torritix.TechHub.Datatypes.EffectivePowerModeEvent>(collector)).EffectivePowerMode);
        // The EPP value comes from powrprof, which is not here: the mode still comes through.
        Assert.Equal(EffectivePowerMode.GameMode, Assert.Single(Collect<EppPowerData>(collector)).EffectivePowerMode);
        Assert.Empty(Collect<PowerPlan>(collector));
    }

    [Fact]
    public void FourKernelPowerEventsOfAScenarioMakeAHibernationPair()
    {
        using var host = new Host("Torritix.TechHub.Plugins.PowerManagement.dll");
        var collector = host.Find<PowerManagementCollector>();
        var start = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        void Raise(SleepStudyEvent.TarceEventId id, DateTime time, params (string, object)[] payload)
            => host.Raise(new SleepStudyEvent("Microsoft-Windows-Kernel-Power", id.ToString(), id, time, false,
                payload.Append(("ScenarioInstanceId", 7UL)).ToDictionary(p => p.Item1, p => p.Item2)));

        Raise(SleepStudyEvent.TarceEventId.ScenarioInstanceStart, start);
        Raise(SleepStudyEvent.TarceEventId.CsEnterReason, start, ("Reason", 0x14L));
        Raise(SleepStudyEvent.TarceEventId.CsExitReason, start.AddHours(1), ("Reason", 0x19L), ("SleepEntered", false));
        Assert.Empty(Collect<SuspendResumeEvent>(collector));
        Raise(SleepStudyEvent.TarceEventId.ScenarioInstanceStop, start.AddHours(1));

        var events = Collect<SuspendResumeEvent>(collector);
        Assert.Equal([SuspendResumeEventType.HibernateEnter, SuspendResumeEventType.HibernateExit], events.Select(e => e.Type));
        Assert.Equal([start, start.AddHours(1)], events.Select(e => e.Timestamp.ToDateTime()));
    }
}
