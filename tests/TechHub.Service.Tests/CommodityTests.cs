using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Commodity;
using Torritix.TechHub.Commodity.Test;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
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

    [Fact]
    public async Task ClientSdkListsAudioCommodityGetsAndSetsVolumeAndMutedAndReceivesVolumeChanged()
    {
        var (agent, sdk) = await StartSdkAgentAsync();
        using var _ = agent;
        try
        {
            var ct = CancellationToken.None;

            var audio = Assert.Single(await sdk.GetCommodityAsync<IAudioCommodity>(ct));
            var changed = new TaskCompletionSource<int>();
            audio.VolumeChanged += (_, e) => changed.TrySetResult(e.Volume);
            audio.Volume = 7;
            Assert.Equal(7, await changed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(7, audio.Volume);

            audio.Muted = true;
            Assert.True(audio.Muted);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task ClientSdkRemovesTheHandlerItIsGivenAndKeepsTheOtherOne()
    {
        var (agent, sdk) = await StartSdkAgentAsync();
        using var _ = agent;
        try
        {
            var ct = CancellationToken.None;

            var audio = Assert.Single(await sdk.GetCommodityAsync<IAudioCommodity>(ct));
            var kept = new TaskCompletionSource<int>();
            var removed = new TaskCompletionSource<int>();
            EventHandler<VolumeChangedArgs> keptHandler = (_, e) => kept.TrySetResult(e.Volume);
            EventHandler<VolumeChangedArgs> removedHandler = (_, e) => removed.TrySetResult(e.Volume);
            audio.VolumeChanged += keptHandler;
            audio.VolumeChanged += removedHandler;
            audio.VolumeChanged -= removedHandler;
            audio.Volume = 9;

            Assert.Equal(9, await kept.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(removed.Task.IsCompleted);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task ClientSdkGivesTheItemsOfTheRequestedCommodityInterfaceOnly()
    {
        var (agent, sdk) = await StartSdkAgentAsync("TechHub.Service.Tests.dll");
        using var _ = agent;
        try
        {
            var ct = CancellationToken.None;

            Assert.Single(await sdk.GetCommodityAsync<IAudioCommodity>(ct));
            Assert.True(Assert.Single(await sdk.GetCommodityAsync<ILampCommodity>(ct)).Lit);
        }
        finally
        {
            agent.StopThread();
        }
    }

    private static async Task<(Agent Agent, CommodityClientSdk Sdk)> StartSdkAgentAsync(params string[] moreWildcards)
    {
        using var started = new ManualResetEventSlim();
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.DataManager.*.dll", "Torritix.TechHub.Commodity.*.dll", "Torritix.TechHub.Plugins.AudioCommodity.dll", .. moreWildcards],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
#pragma warning disable CS0618 // the SDK class is the plugin the agent hosts
        var sdk = agent.PluginManager.FindPluginByType<CommodityClientSdk>();
#pragma warning restore CS0618
        await sdk.InitializeAsync(ApplicationContracts.ApplicationGuid("SupportAssist"), TimeSpan.FromSeconds(20), CancellationToken.None);
        return (agent, sdk);
    }
}

/// <summary>A second commodity interface, served beside the audio one.</summary>
[CommodityInterface("{9f3b6c21-4e7d-4a85-b0c2-7d1e5a9f3c48}")]
public interface ILampCommodity : ICommodity
{
    bool Lit { get; }
}

/// <summary>Serves one lamp item through <see cref="ILampCommodity"/>.</summary>
[AllevexPlugin("{4c8e2a17-6b3d-4f90-9a5e-1d7c3b8f2e64}", "Lamp Commodity", "Serves one lamp item.")]
public class LampCommodity() : BaseCommoditySupportPlugin(nameof(LampCommodity))
{
    public static readonly ItemId Lamp = new("Lamp.0");

    [ItemEnumerator(typeof(ILampCommodity))]
    public Task<IEnumerable<ItemId>> ItemEnumeratorAsync(CancellationToken ct) => Task.FromResult<IEnumerable<ItemId>>([Lamp]);

    [OperationSupportChecker(typeof(ILampCommodity))]
    public ValueTask<bool> SupportCheckerAsync(ItemId item, string memberName, CommodityOperation operation, CancellationToken ct) => ValueTask.FromResult(item == Lamp);

    [CommoditySupport(typeof(ILampCommodity), CommodityOperation.GetProperty, nameof(ILampCommodity.Lit))]
    public Task<bool> GetLitAsync(ItemId item, CancellationToken ct) => Task.FromResult(true);
}
