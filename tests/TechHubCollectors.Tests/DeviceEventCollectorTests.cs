using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

namespace TechHubCollectors.Tests;

public class DeviceEventCollectorTests
{
    [Fact]
    public void DockAttachEventsAreCachedUntilCollected()
    {
        using var host = new Host("Torritix.TechHub.Plugins.Dock.dll");
        var collector = host.Find<DockCollector>();
        const string path = @"\\?\HID#VID_413C&PID_B06E#8&e6818d8&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        host.Raise(new DeviceChangeEvent(DeviceChangeEvent.EventType.DeviceArrival, new Guid("4D1E55B2-F16F-11CF-88CB-001111000030"), path, DateTime.UtcNow));

        var attach = Assert.Single(Collector.Collect<DockStateEvent>(collector));
        Assert.Equal(DockStateEvent.Types.DockStateType.Attach, attach.StateType);
        Assert.Equal("HID", attach.DeviceClass);
        Assert.Equal(path.ToUpper(), attach.DevicePath);
        Assert.Empty(Collector.Collect<DockStateEvent>(collector));
        // No dock answers the diagnostics library here: a named dock is unknown.
        Assert.Throws<ArgumentOutOfRangeException>(() => Collector.Collect<DockInfo>(collector, new ItemId("Dock_X")));
    }

    [Fact]
    public void DeviceStateEventsOtherThanAddedOrChangedAreNotQueued()
    {
        using var host = new Host("Torritix.TechHub.Plugins.DeviceState.dll");
        var collector = host.Find<DeviceStateCollector>();
        host.Raise(new DeviceStateChangedEvent(DeviceStateChangedEvent.DeviceState.Removed, null!, DateTime.UtcNow));
        Assert.Empty(Collector.Collect<DeviceState>(collector));
    }
}
