using Torritix.UnifiedAgent.SubAgentControl.Client.Console;
using Torritix.UnifiedAgent.SubAgentControl.Common;

namespace ThickClient.Tests;

/// <summary>088 hooks the sub-agent managers that start after it, and lets them go when disposed.</summary>
public class SubAgentControlClientTests
{
    [Fact]
    public void SubAgentManagerStartedLaterIsHookedUntilDispose()
    {
        var console = new FakeConsole();
        var client = new SubAgentControlClientConsole(console);
        client.OnStartPlugin();
        var manager = new Manager();

        console.Start(manager);
        Assert.True(manager.Hooked);

        client.Dispose();
        Assert.False(manager.Hooked);
    }

    private sealed class Manager : ISubAgentClientManagement
    {
        public event EventHandler<SubAgentControlDeets> SacmStopEvent;

        public bool Hooked => SacmStopEvent != null;
    }
}
