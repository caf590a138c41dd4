using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace TechHub.Tests;

public class ClientSdkTests
{
    [Fact]
    public async Task AgentHostsDtpPluginsAndAClientSdkRegistersItsAppThroughTheRequestHandler()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        using var started = new ManualResetEventSlim();
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "TechHub Tests",
            AgentDataDirectory = folder,
            PluginWildcards = ["TechHub.Tests.dll", "Torritix.TechHub.Plugins.SystemNotification.dll"],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var sdk = agent.PluginManager.FindPluginByType<TestClientSdk>();
            var dataManager = agent.PluginManager.FindPluginByType<TestDataManager>();
            Assert.IsType<PowerTestCollector>(agent.PluginManager.FindPluginByType<ICollector>());
            Assert.IsType<SystemNotificationSupport>(agent.PluginManager.FindPluginByType<ISystemNotificationSupport>());

            await Assert.ThrowsAsync<UnsupportedAppException>(() => sdk.InitializeAsync(ClientAppId.New(), TimeSpan.FromSeconds(10), CancellationToken.None));
            await sdk.InitializeAsync(TestDataManager.KnownApp, TimeSpan.FromSeconds(10), CancellationToken.None);
            Assert.True(await dataManager.IsClientRegisteredAsync(TestDataManager.KnownApp, CancellationToken.None));

            Assert.True(await sdk.UnregisterAsync(CancellationToken.None));
            Assert.False(await dataManager.IsClientRegisteredAsync(TestDataManager.KnownApp, CancellationToken.None));
        }
        finally
        {
            agent.StopThread();
        }
    }
}

public interface ITestDataManager : IRegistrationSupport, IStreamingSupport, IInitializationNotificationSupport
{
}

public interface ITestRequestHandler : IAppRegistration, IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient
{
}

[Plugin("{2b7c4e91-8d3f-4a06-b5e2-7c1d9f0a3e58}", "TestClientSdk", Version = "1.0.0.0", Description = "Client SDK under test")]
public class TestClientSdk(IAgent agent) : BaseClientSdk<ITestRequestHandler>(agent, nameof(TestClientSdk));

[Plugin("{8e1f5a2c-4b7d-49e3-a0c6-3d2e1f9b8a74}", "TestRequestHandler")]
public class TestRequestHandler() : BaseClientRequestHandler<ITestDataManager>(nameof(TestRequestHandler)), ITestRequestHandler, IAgentPlugin
{
    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(TestRequestHandler) };

    public void OnStartPlugin()
    {
    }

    public void OnStopPlugin()
    {
    }
}

/// <summary>The data manager the request handler reads its client registrations from: one known app, kept in memory.</summary>
[Plugin("{c5d3a7e9-1f2b-4c8d-9e6a-0b4f7d2c1a36}", "TestDataManager")]
public class TestDataManager(IAgent agent) : BaseAgentPlugin(agent, nameof(TestDataManager)), ITestDataManager
{
    public static readonly ClientAppId KnownApp = new("{4a9d2f6e-7c1b-4e38-8f05-6b3a2d1c9e47}");
    private readonly HashSet<ClientAppId> _registered = [];

    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);

    public Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(_registered.Add(clientAppId));

    public Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(_registered.Contains(clientAppId));

    public Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(_registered.Remove(clientAppId));

    public ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken ct)
        => ValueTask.FromResult<IEnumerable<(ClientAppId, string)>>([(KnownApp, "Known App")]);

    public Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct)
        => clientAppId == KnownApp ? Task.FromResult("Known App") : throw new ArgumentException("app ID not found", nameof(clientAppId));

    public Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken ct) => Task.FromResult(_registered.ToList());

    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct)
        => throw new NotSupportedException();
}

[Plugin("{f0a1b2c3-d4e5-4f60-8a7b-9c0d1e2f3a4b}", "TestSecureFileStore")]
public class TestSecureFileStore(IAgent agent) : BaseAgentPlugin(agent, nameof(TestSecureFileStore)), ISecureFileStorePlugin, IInitializationNotificationSupport
{
    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);

    public Task StoreFileAsync(SecureFileId fileId, string path, TimeSpan retention, CancellationToken ct) => throw new NotSupportedException();

    public Task<(string, string)> RetrieveFileAsync(SecureFileId fileId, ClientAppId appId, CancellationToken ct) => throw new NotSupportedException();

    public Task RemoveFileAsync(SecureFileId fileId, CancellationToken ct) => throw new NotSupportedException();

    public Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct) => throw new NotSupportedException();
}
