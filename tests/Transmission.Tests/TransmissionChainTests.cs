using System.Collections.Concurrent;
using AstraServer;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Plugin.DeviceManager;
using Torritix.TechHub.Common;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.FileData;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.UnifiedAgent.Common;
using Xunit;
using IDataManager = Torritix.TechHub.Transmission.IDataManager;
using IClientRequestHandler = Torritix.TechHub.Transmission.IClientRequestHandler;

// Each test class runs its own agent (AgentInstance.Current is process-wide).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Transmission.Tests;

/// <summary>A client through the transmission request handler (111), the transmission manager (122) and the Astra transmitter (105).</summary>
public class TransmissionChainTests
{
    /// <summary>One Astra stand-in for the test run: the transmitter's helpers keep their device manager and its tokens for the process.</summary>
    public static readonly AstraServerStandIn Server = new(18091);

    /// <summary>Starts the DTP service plugins of the transmission chain, over the real collection manager, data store and secure file store.</summary>
    public static Agent Start(string data, params string[] more)
    {
        Environment.SetEnvironmentVariable(AstraServerConfigPlugin.Setting, Server.BaseUri.ToString());
        // The data store keeps its database between starts: each run starts on an empty one.
        foreach (var file in Directory.Exists(Torritix.TechHub.Common.KnownFolders.Database) ? Directory.GetFiles(Torritix.TechHub.Common.KnownFolders.Database, "DTPDB.DB*") : []) File.Delete(file);
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP", AgentDataDirectory = data ?? Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Transmission.ClientRequestHandler.dll", "Torritix.TechHub.Transmission.dll", "Torritix.RENLABEX.PrivacyPlugin.dll",
                "Torritix.TechHub.Plugins.AstraTransmitter.dll", "Torritix.Client.Framework.Plugin.DeviceManager.dll", "Torritix.TechHub.Instrumentation.CollectionManager.dll",
                "Torritix.TechHub.DataManager.Instrumentation.dll", "Torritix.TechHub.DataManager.DataStore.dll", "Torritix.TechHub.DataManager.SecureFileStore.dll",
                "Torritix.TechHub.Plugins.CommonPlatformServices.dll", "Transmission.Tests.dll", .. more]
        });
        AgentInstance.Current = agent;
        var store = new PersistentStore(DtpLog.Create("Test"));
        store.SetValue("DeviceRegistrationServer", Server.BaseUri.ToString());
        store.SetValue("MidnightTransmission", 1); // SupportAssist's flag, kept by 038's Configuration Manager
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        return agent;
    }

    [Fact]
    public async Task RealtimeDataAndFileAreSentAndTheObserverIsToldTransmittedWhileHighPriorityDataWaitsQueued()
    {
        using var agent = Start(null);
        try
        {
            using var cts = new CancellationTokenSource(30000);
            var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
            var client = new ClientInformation(ClientAppId.New(), "app", "1.0");
            var observer = new Observer();
            await handler.RegisterObserverAsync(client.ClientAppId, observer, cts.Token);
            TransmissionConfiguration Config(Priority priority) => new(1, 1, default, priority, null);
            var info = new SystemInformation { Name = "Chain" };
            var unit = new PayloadUnit(info.Metadata.DatatypeId, [new CollectionDatatypeItem<SystemInformation>(info, ItemId.All, DateTimeOffset.UtcNow)]);
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "chain.log");
            await File.WriteAllTextAsync(path, "line 1\n");

            var ids = new[]
            {
                await handler.TransmitDataAsync(new TransmissionData(client, Config(Priority.Realtime), [unit]), cts.Token),
                await handler.FileUploadAsync(path, client, Config(Priority.Realtime), [], null, cts.Token),
                await handler.TransmitDataAsync(new TransmissionData(client, Config(Priority.High), [unit]), cts.Token),
            };
            foreach (var id in ids)
            {
                await handler.SubscribeToTransmissionUpdatesAsync(client.ClientAppId, id, cts.Token);
            }

            Assert.Equal([TransmissionState.Transmitted, TransmissionState.Transmitted, TransmissionState.Queued], ids.Select(id => observer.States[id]));
            Assert.Equal(TransmissionState.Transmitted, (await handler.QueryCurrentTransmissionStatusAsync(client.ClientAppId, ids[0], cts.Token)).State);
            Assert.Equal(ids[2], agent.PluginManager.FindPluginByType<TransmissionStandIn>().Queue.Keys.Single());
            Assert.Single(Server.Events, e => e.Contains("Chain"));
            Assert.Contains(Server.Events, e => e.Contains("chain.log"));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task AnOrdinaryGzipLogFileIsUploaded()
    {
        using var agent = Start(null);
        try
        {
            using var cts = new CancellationTokenSource(30000);
            var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "plain.log.gz");
            using (var gz = new System.IO.Compression.GZipStream(File.Create(path), System.IO.Compression.CompressionMode.Compress))
            {
                gz.Write("line 1\n"u8);
            }

            await handler.FileUploadAsync(path, new ClientInformation(ClientAppId.New(), "app", "1.0"), new TransmissionConfiguration(1, 1, default, Priority.Realtime, null), [], null, cts.Token);
            Assert.Contains(Server.Events, e => e.Contains("plain.log.gz"));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task AProxyHostWithoutSchemeIsRefusedAndNotStored()
    {
        using var agent = Start(null);
        try
        {
            var handler = agent.PluginManager.FindPluginByType<Torritix.TechHub.Transmission.IConfigurationRequestHandler>();

            await Assert.ThrowsAsync<ArgumentException>(() => handler.ApplyProxySettingsAsync(new NetworkProxySettings { Host = "proxy", Port = 8080 }, default));

            // A stored one would be restored, and throw, at every later start.
            Assert.False(new PersistentStore(DtpLog.Create("Test")).ContainsKey("UserDefinedProxySettings"));
        }
        finally
        {
            agent.StopThread();
        }
    }

    private sealed class Observer : IObserver<TransmissionStatus>
    {
        public readonly ConcurrentDictionary<TransmissionId, TransmissionState> States = new();
        public void OnNext(TransmissionStatus value) => States[value.Id] = value.State;
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}

/// <summary>Stands for the transmission data manager (022 reaches Initialized on Windows only: HKLM product key): the queue, states and subscribers in memory.</summary>
[Plugin("{755fa043-3b6c-45c6-8eb5-8b5a80e0ea14}", "TransmissionStandIn")]
public class TransmissionStandIn : IDataManager
{
    public readonly ConcurrentDictionary<TransmissionId, StoredQueueItem> Queue = new();
    private readonly ConcurrentDictionary<(ClientAppId, TransmissionId), Row> _rows = new();

    public Task PersistQueueItemAsync(DateTimeOffset actionTime, TransmissionDataUnit dataUnit, CancellationToken ct) => Task.FromResult(Queue[dataUnit.Id] = new(actionTime, dataUnit));
    public Task RemoveQueueItemAsync(TransmissionId id, CancellationToken ct) => Queue.TryRemove(id, out _) ? Task.CompletedTask : throw new KeyNotFoundException($"{id}");
    public Task<IEnumerable<StoredQueueItem>> ReadPersistedQueueAsync(CancellationToken ct) => Task.FromResult<IEnumerable<StoredQueueItem>>(Queue.Values.ToList());
    public Task PersistCurrentNotificationStateAsync(ClientAppId c, TransmissionStatus s, CancellationToken ct) => Update(c, s.Id, r => r with { Current = s.State, Message = s.Message });
    public Task PersistNotifiedStateAsync(ClientAppId c, TransmissionStatus s, CancellationToken ct) => Update(c, s.Id, r => r with { Notified = s.State });
    public Task PersistSubscriberAsync(ClientAppId c, TransmissionId t, CancellationToken ct) => Update(c, t, r => r with { Subscribed = true });
    public Task RemoveSubscriberAsync(ClientAppId c, TransmissionId t, CancellationToken ct) => Update(c, t, r => r with { Subscribed = false });
    public Task<(TransmissionState? CurrentState, string? message)> GetCurrentNotificationStateAsync(ClientAppId c, TransmissionId t, CancellationToken ct) => Task.FromResult((_rows[(c, t)].Current, _rows[(c, t)].Message));
    public Task<TransmissionState?> GetNotifiedStateAsync(ClientAppId c, TransmissionId t, CancellationToken ct) => Task.FromResult(_rows[(c, t)].Notified);
    public Task<List<(ClientAppId clientAppId, TransmissionId)>> GetSubscribersAsync(CancellationToken ct) => Task.FromResult(_rows.Where(r => r.Value.Subscribed).Select(r => r.Key).ToList());

    private Task Update(ClientAppId c, TransmissionId t, Func<Row, Row> change)
    {
        _rows.AddOrUpdate((c, t), _ => change(new()), (_, r) => change(r));
        return Task.CompletedTask;
    }

    private sealed record Row(TransmissionState? Current = null, string Message = null, TransmissionState? Notified = null, bool Subscribed = false);

    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification { add { } remove { } }
    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);
    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(TransmissionStandIn) };
    public void OnStartPlugin() { }
    public void OnStopPlugin() { }

    // The Orchestrator registers its client app.
    public ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken ct) =>
        ValueTask.FromResult<IEnumerable<(ClientAppId, string)>>([(Torritix.TechHub.Sdk.Common.ApplicationContracts.ApplicationGuid("RENLABEXOrchestrator"), "RENLABEXOrchestrator")]);
    public Task<bool> SaveClientRegistrationAsync(ClientAppId c, CancellationToken ct) => Task.FromResult(true);

    // Not called on these paths.
    private static NotSupportedException No => new();
    public Task<bool> IsClientRegisteredAsync(ClientAppId c, CancellationToken ct) => throw No;
    public Task<bool> RemoveClientRegistrationAsync(ClientAppId c, CancellationToken ct) => throw No;
    public Task<string> GetClientApplicationNameAsync(ClientAppId c, CancellationToken ct) => throw No;
    public Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken ct) => throw No;
    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId c, DatatypeId d, ItemId i, IObserver<DatatypeStreamingArg> o, CancellationToken ct) => throw No;
}

/// <summary>Stands for the telemetry consent plugin (068's plugin class is not in the tree): consent given.</summary>
[Plugin("{3B0E026C-40B7-4914-9067-42BEDCE5609F}", "TestTelemetryConsent")]
public class TestTelemetryConsent(Torritix.Client.Framework.Interfaces.IAgent agent) : BaseAgentPlugin(agent, "Consent"), ITelemetryConsent
{
    public event EventHandler TelemetryConsentChanged { add { } remove { } }

    public Task<bool> GetTelemetryConsentAsync() => Task.FromResult(true);
}

/// <summary>Collects SystemInformation and OperatingSystemInfo, which the transmitters are initialized with: no collector of them stands in the tree.</summary>
[Torritix.TechHub.Common.Attributes.DtpPlugin("{7e3a9c21-4b5d-4f60-8a1e-2c9d7b3f5e48}", "TestSystemCollector", "System identity")]
public class TestSystemCollector() : Torritix.TechHub.Common.Utilities.BaseClasses.BaseCollectorPlugin("TestSys")
{
    /// <summary>Holds the system collection, and so the transmitters' and the Orchestrator's start, until a test has stored its samples.</summary>
    public static Task Gate = Task.CompletedTask;

    [CollectionMethod]
    private List<CollectionDatatypeItem<SystemInformation>> CollectSystem(ItemId itemId, CancellationToken ct)
    {
        Gate.Wait(ct);
        return [new(new() { Name = "Laptop", ServiceTag = "TAG0001" }, ItemId.All, DateTimeOffset.UtcNow)];
    }

    [CollectionMethod]
    private List<CollectionDatatypeItem<OperatingSystemInfo>> CollectOs(ItemId itemId, CancellationToken ct) =>
        [new(new() { Version = "10.0", OSLanguage = "en-US", OobeDate = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(DateTime.UtcNow) }, ItemId.All, DateTimeOffset.UtcNow)];
}

/// <summary>The Orchestrator (038) over the scheduler, the analytics, instrumentation and transmission request handlers and the analytics plugins.</summary>
public class OrchestratorTests
{
    [Fact]
    public async Task TheStartupRunCollectsAndTheMadeUpMidnightRunAnalysesAndAlertsOnYesterdaysSamplesForItsClient()
    {
        var start = DateTimeOffset.UtcNow;
        var app = Torritix.TechHub.Sdk.Common.ApplicationContracts.ApplicationGuid("RENLABEXOrchestrator");
        var noon = new DateTimeOffset(DateTime.Today).AddHours(-12);
        // The data folder of an agent that last ran its midnight task days ago.
        var data = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(data, "Scheduler"));
        File.WriteAllText(Path.Combine(data, "Scheduler", "RENLABEX-MidnightEvent.lastrun"), DateTime.UtcNow.AddDays(-3).ToString("o"));
        var samplesStored = new TaskCompletionSource();
        TestSystemCollector.Gate = samplesStored.Task;
        using var agent = TransmissionChainTests.Start(data, "Torritix.RENLABEX.Orchestration.dll", "Torritix.Client.Framework.Plugin.Scheduler.dll",
            "Torritix.TechHub.Analytics.ClientRequestHandler.dll", "Torritix.TechHub.DataManager.Analytics.dll", "Torritix.TechHub.Instrumentation.ClientRequestHandler.dll",
            "Torritix.TechHub.Plugins.ApplicationAnalyzer.dll", "Torritix.TechHub.Plugins.CableAlerter.dll");
        try
        {
            // Yesterday's samples, kept by the instrumentation data manager (123) as the collection manager keeps them.
            var samples = agent.PluginManager.FindPluginByType<Torritix.TechHub.Instrumentation.Interfaces.IDataManager>();
            Task Save<T>(T data, DatatypeId id, DateTimeOffset at) where T : Google.Protobuf.IMessage<T> =>
                samples.SaveCollectionDatatypeAsync(id, [new(new CollectionDatatypeItem<T>(data, ItemId.All, at), [app])], CollectionReason.Periodic, default);
            var cable = new CableInfo().Metadata.DatatypeId;
            await Save(new ProcessInformationSet { ProcessInfoSet = { new ProcessInformation { ProductName = "Editor", ProductVersion = "1.0", ModulePath = "Editor", ProcessId = 7, ElapsedTimeInSeconds = 60, SamplingIntervalInSeconds = 60 } } },
                new ProcessInformationSet().Metadata.DatatypeId, noon);
            await Save(new CableInfo { Name = "USB-C", CurrentState = CableState.Connected }, cable, noon);
            await Save(new CableInfo { Name = "USB-C", CurrentState = CableState.Disconnected }, cable, noon.AddHours(1));
            samplesStored.SetResult();

            var instrumentation = agent.PluginManager.FindPluginByType<Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler>();
            List<ICollectionDatatypeItem> stored = [];
            for (var i = 0; i < 90 && stored.Count == 0; i++)
            {
                await Task.Delay(1000);
                try
                {
                    stored = await instrumentation.RetrieveClientDataAsync(app, new SystemInformation().Metadata.DatatypeId, ItemId.All, start, DateTimeOffset.UtcNow, default).ToListAsync();
                }
                catch (Torritix.TechHub.Sdk.Exceptions.Configuration.ClientNotRegisteredException)
                {
                }
            }

            var crh = agent.PluginManager.FindPluginByType<Torritix.TechHub.Analytics.IClientRequestHandler>();
            var analyses = await crh.RetrieveClientAnalysisDataAsync(app, new ApplicationAnalysis().Metadata.DatatypeId, ItemId.All, start, DateTimeOffset.UtcNow, default).ToListAsync();
            Assert.Equal("TAG0001", SystemInformation.Parser.ParseFrom(stored.First().SerializedBlob).ServiceTag);
            Assert.Contains(analyses, a => ApplicationAnalysis.Parser.ParseFrom(a.SerializedBlob).Name == "Editor");
            var alerts = await crh.RetrieveClientAlertDataAsync(app, new CableStatusChangeAlert().Metadata.DatatypeId, ItemId.All, start, DateTimeOffset.UtcNow, default).ToListAsync();
            Assert.Equal(CableState.Disconnected, CableStatusChangeAlert.Parser.ParseFrom(alerts.Single().Item1.SerializedBlob).CurrentState);
            // The midnight transmission ran (consent given, flag set); its upload stops at the signature check of the Orchestrator's assembly (WinVerifyTrust),
            // so its last-run time is not advanced and the window is sent again on the next run.
            Assert.False(new PersistentStore(DtpLog.Create("Test")).ContainsKey("MidnightTransmissionLastExecutionTime"));
        }
        finally
        {
            samplesStored.TrySetResult();
            agent.StopThread();
        }
    }
}
