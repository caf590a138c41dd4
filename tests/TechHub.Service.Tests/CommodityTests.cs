using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Commodity.Test;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace TechHub.Service.Tests;

public class CommodityTests
{
    private sealed class Observer : IObserver<EventArgs>
    {
        public readonly TaskCompletionSource<EventArgs> Received = new();

        public void OnCompleted() { }

        public void OnError(Exception error) { }

        public void OnNext(EventArgs value) => Received.TrySetResult(value);
    }

    [Fact]
    public async Task AudioCommodityListsItsItemGetsAndSetsVolumeAndRaisesVolumeChanged()
    {
        using var started = new ManualResetEventSlim();
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Plugins.AudioCommodity.dll"],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var audio = agent.PluginManager.FindPluginByType<ICommoditySupport>();
            var ct = CancellationToken.None;
            var id = Assert.Single(await audio.GetCommodityInterfacesAsync(ct));
            var item = Assert.Single(await audio.GetItemsAsync(id, ct));

            var observer = new Observer();
            var subscription = await audio.SubscribeAsync(id, item, nameof(IAudioCommodity.VolumeChanged), observer, ct);
            await audio.SetPropertyAsync(id, item, nameof(IAudioCommodity.Volume), 5, ct);
            Assert.Equal(5, Assert.IsType<VolumeChangedArgs>(await observer.Received.Task.WaitAsync(TimeSpan.FromSeconds(5))).Volume);
            Assert.Equal(5, await audio.GetPropertyAsync(id, item, nameof(IAudioCommodity.Volume), ct));

            await audio.SetPropertyAsync(id, item, nameof(IAudioCommodity.Muted), false, ct);
            Assert.Equal(false, await audio.GetPropertyAsync(id, item, nameof(IAudioCommodity.Muted), ct));
            await audio.UnsubscribeAsync(id, item, subscription, ct);
        }
        finally
        {
            agent.StopThread();
        }
    }
}
