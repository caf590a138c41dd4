using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.UnifiedAgent.Common;
using Google.Protobuf;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Xunit;
using static Torritix.TechHub.Plugins.SystemNotification.ISystemNotificationSupport;

namespace TechHubCollectors.Tests;

internal static class Collector
{
    // What a collector's CollectData gives for all items of datatype T, parsed.
    public static List<T> Collect<T>(Torritix.TechHub.Common.Utilities.BaseClasses.BaseCollector collector, ItemId? itemId = null)
        where T : IMessage<T>, IMetadataProvider<CollectionDatatypeMetadata>, new()
        => collector.CollectData(new T().Metadata.DatatypeId, itemId ?? ItemId.All, CancellationToken.None)!
            .Select(i => new MessageParser<T>(() => new T()).ParseFrom(i.SerializedBlob)).ToList();
}

// Runs the named collector assemblies in an agent, with this assembly's System Notification plugin handing them
// the events a test raises (the Windows window, WMI and trace sources are not here).
internal sealed class Host : IDisposable
{
    private readonly Agent _agent;

    public Host(params string[] plugins)
    {
        using var started = new ManualResetEventSlim();
        _agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = [.. plugins, "TechHubCollectors.Tests.dll"],
        });
        _agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        _agent.StartThread();
        Assert.True(started.Wait(10000));
    }

    public T Find<T>() => _agent.PluginManager.FindPluginByType<T>();

    public void Raise<TEvent>(TEvent e) where TEvent : BaseEvent
        => ((EventReceiveCallback<TEvent>)Find<Notifications>().Callbacks[typeof(TEvent)])(e);

    public void Dispose() => _agent.StopThread();
}

[DtpPlugin("{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}", "System Notification Support Plugin", "Test events", Version = "3.1.3.8174")]
[Torritix.Client.Framework.Common.Annotations.PublishedInterface(typeof(ISystemNotificationSupport))]
public sealed class Notifications : ISystemNotificationSupport, IAgentPlugin
{
    public readonly Dictionary<Type, Delegate> Callbacks = [];

    private sealed class Listener : IEventListener
    {
        public void Run() { }
        public Task RunAsync() => Task.CompletedTask;
        public void Stop() { }
        public void SetMaximumNumberOfCachedEvent(uint maxNumber) { }
        public void SetDelayInterval(TimeSpan delayInterval) { }
        public void Dispose() { }
    }

    public IEventListener GetEventListener<TEvent>(EventReceiveCallback<TEvent> userCallback, params object[] args) where TEvent : BaseEvent
    {
        Callbacks[typeof(TEvent)] = userCallback;
        return new Listener();
    }

    public void RegisterEvent<TEvent>(EventReceiveCallback<TEvent> userCallback, params object[] args) where TEvent : BaseEvent
        => Callbacks[typeof(TEvent)] = userCallback;

    public void DeregisterEvent<TEvent>(EventReceiveCallback<TEvent> userCallback) where TEvent : BaseEvent
        => Callbacks.Remove(typeof(TEvent));

    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = "Test notifications", PluginEnabled = true };

    public void OnStartPlugin() { }

    public void OnStopPlugin() { }
}
