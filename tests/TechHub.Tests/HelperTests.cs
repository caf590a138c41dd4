using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;
using Xunit;
using static Torritix.TechHub.Common.Utilities.Helpers.StateTimeEstimationHelper;

namespace TechHub.Tests;

public class HelperTests
{
    [Fact]
    public async Task DefaultProfileGivesDatatypeStatesAndSchedules()
    {
        var profile = new DefaultConfigurationProfile(DtpLog.Create("Test"));
        var states = new Dictionary<string, DatatypeState>();
        var schedules = new Dictionary<string, string>();

        await profile.EnumerateDatatypesStateAsync(DatatypeMetadataVault.Collection.DatatypeIdToMetadata.Values, "Instrumentation",
            (m, s, _) => { states[m.Name] = s; return Task.CompletedTask; }, CancellationToken.None);
        await profile.EnumerateScheduleAsync("Instrumentation", "Schedule",
            (name, schedule, _) => { schedules[name] = schedule; return Task.CompletedTask; }, CancellationToken.None);

        Assert.Equal(DatatypeState.Enabled, states["PowerSource"]);
        Assert.Equal(4, states.Count);
        Assert.Equal("04:00:00", schedules["PowerSource"]);
        Assert.False(schedules.ContainsKey("PowerSourceChangeEvent"));
    }

    [Fact]
    public void EstimateSplitsAnUnloggedStateChangeMidway()
    {
        var t0 = new DateTimeOffset(2026, 1, 1, 8, 0, 0, TimeSpan.Zero);
        (DateTimeOffset, Event, TimeSpan?)[] events =
        [
            (t0, Event.StartUp, null),
            (t0.AddMinutes(4), Event.State1, null),
            (t0.AddMinutes(10), Event.State2, null),
            (t0.AddMinutes(12), Event.CloseDown, null),
        ];

        var (state1, state2, absent) = Estimate(t0, t0.AddHours(1), events, TimeSpan.FromMinutes(5));

        var first = Assert.Single(state1.Sessions);
        Assert.Equal(TimeSpan.FromMinutes(7), first.EstimatedLength);
        Assert.Equal(StateContext.Reason.PowerUp, first.StartReason);
        var second = Assert.Single(state2.Sessions);
        Assert.Equal(t0.AddMinutes(7), second.StartTime);
        Assert.Equal(TimeSpan.FromMinutes(5), second.EstimatedLength);
        Assert.Equal(StateContext.Reason.PowerDown, second.EndReason);
        Assert.Equal(1, state2.TransitionCount);
        Assert.Null(absent);
    }
}
