using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace TechHub.Service.Tests;

public class SystemGlobalsTests
{
    [Fact]
    public async Task SystemGlobalsPublishTheServiceTagManufacturerAndFormFactorOfAStreamedSystemInformationItem()
    {
        using var started = new ManualResetEventSlim();
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Plugins.SystemGlobalsSupport.dll", "TechHub.Service.Tests.dll"],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var globals = agent.PluginManager.FindPluginByType<ISystemGlobalsProvider>();
            var updates = new System.Collections.Concurrent.ConcurrentDictionary<GlobalProperty, string>();
            globals.PropertyUpdateEvent += (_, e) => updates[e.Property] = e.SerializedValue;

            var item = new SystemInformation { ServiceTag = "ABC1234", Manufacturer = "Torritix Inc.", ChassisType = SystemInformation.Types.SystemChassisType.Notebook };
            var observer = await agent.PluginManager.FindPluginByType<StreamingDataManager>().Observer.Task.WaitAsync(TimeSpan.FromSeconds(10));
            observer.OnNext(new DatatypeStreamingArg(item.Metadata.DatatypeId, new ItemId("System"), [new CollectionDatatypeItem<SystemInformation>(item, new ItemId("System"), DateTimeOffset.UtcNow)]));

            Assert.Equal("\"ABC1234\"", updates[GlobalProperty.ServiceTag]);
            Assert.Equal(((int)Manufacturer.Torritix).ToString(), updates[GlobalProperty.Manufacturer]);
            Assert.Equal(((int)FormFactor.Laptop).ToString(), updates[GlobalProperty.FormFactor]);
            Assert.Equal(("\"ABC1234\"", typeof(string)), await globals.GetInitialValueAsync(GlobalProperty.ServiceTag, CancellationToken.None));
        }
        finally
        {
            agent.StopThread();
        }
    }
}

/// <summary>Stands for the instrumentation data manager (123, not in the build): hands out the SystemInformation subscription.</summary>
[Plugin("{6d2f8b14-9c3e-4a57-8e21-4b0c7f5a9d63}", "StreamingDataManager")]
public class StreamingDataManager : IDataManager
{
    public readonly TaskCompletionSource<IObserver<DatatypeStreamingArg>> Observer = new();

    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification { add { } remove { } }

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);

    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct)
    {
        if (datatypeId == new SystemInformation().Metadata.DatatypeId)
        {
            Observer.TrySetResult(observer);
        }

        return Task.FromResult<IMarshalableDisposable>(new MarshalableDisposable(() => { }));
    }

    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(StreamingDataManager) };

    public void OnStartPlugin() { }

    public void OnStopPlugin() { }

    public Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken ct) => throw new NotSupportedException();
    public Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken ct) => throw new NotSupportedException();
    public Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken ct) => throw new NotSupportedException();
    public ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct) => throw new NotSupportedException();
    public Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task<bool> UpdateConfigurationProfileStateAsync(ProfileId id, ProfileState state, CancellationToken ct) => throw new NotSupportedException();
    public Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task<ProfileState> GetProfileStateAsync(ProfileId id, CancellationToken ct) => throw new NotSupportedException();
    public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataAsync(DatatypeId d, ItemId i, DateTimeOffset from, DateTimeOffset to, CancellationToken ct) => throw new NotSupportedException();
    public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataForClientAsync(ClientAppId c, DatatypeId d, ItemId i, DateTimeOffset from, DateTimeOffset to, CancellationToken ct) => throw new NotSupportedException();
    public IAsyncEnumerable<CollectionRequestData> RetrieveCollectionRequestAsync(ClientAppId c, DatatypeId d, ItemId i, CancellationToken ct) => throw new NotSupportedException();
    public IAsyncEnumerable<CollectionRequestData> LoadCollectionRequestsAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task SaveCollectionRequestAsync(CollectionRequestData r, CancellationToken ct) => throw new NotSupportedException();
    public Task RemoveCollectionRequestsAsync(DatatypeId d, ClientAppId c, ItemId i, CancellationToken ct) => throw new NotSupportedException();
    public Task SaveCollectionDatatypeAsync(DatatypeId d, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CollectionReason r, CancellationToken ct) => throw new NotSupportedException();
    public Task<Torritix.TechHub.Sdk.Metadata.DatatypeState> LoadDatatypeStateAsync(DatatypeId d, CancellationToken ct) => throw new NotSupportedException();
    public Task SaveIfNotFoundDatatypeStateAsync(DatatypeId d, string n, Version v, Torritix.TechHub.Sdk.Metadata.DatatypeState s, CancellationToken ct) => throw new NotSupportedException();
    public Task<bool> UpdateDatatypeStateAsync(DatatypeId d, Torritix.TechHub.Sdk.Metadata.DatatypeState s, CancellationToken ct) => throw new NotSupportedException();
    public ValueTask<TimeSpan> GetRetentionDurationAsync() => throw new NotSupportedException();
    public ValueTask<Torritix.TechHub.Common.SmiAction> GetSmiActionAsync(string m, string b, CancellationToken ct) => throw new NotSupportedException();
}
