using BELVEDOR.Common.Helpers;
using BELVEDOR.Manager.Interfaces;
using System.Reflection;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.RENLABEX.Orchestration;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common;
using IConfigurationRequestHandler = Torritix.TechHub.Sdk.Common.PluginInterfaces.Orchestrator.IConfigurationRequestHandler;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Transmission;
using Torritix.UnifiedAgent.Common;
using Xunit;

// The orchestrator's scheduled tasks find their agent through the process-wide AgentInstance.Current.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TechHub.Service.Tests;

/// <summary>038's Configuration Manager, the Orchestrator's schedules and the telemetry consent plugin (068), in an in-process agent as the DTP service loads them.</summary>
public class OrchestrationTests
{
    private static Agent Start(string dataDirectory, params string[] plugins)
    {
        using var started = new ManualResetEventSlim();
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = dataDirectory,
            PluginWildcards = plugins,
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        return agent;
    }

    [Fact]
    public async Task SupportAssistFlagsSwitchMidnightAndRealtimeTransmissionUnderConsent()
    {
        var agent = Start(Directory.CreateTempSubdirectory().FullName, "Torritix.RENLABEX.Orchestration.dll", "TechHub.Service.Tests.dll");
        try
        {
            var manager = (ConfigurationManager)agent.PluginManager.FindPluginByType<IConfigurationRequestHandler>();
            const string flags = """{ "Profile": { "Orchestrator": { "MidnightTransmission": "Enabled", "RealtimeTransmission": "Disabled" } } }""";

            await Assert.ThrowsAsync<UnsupportedAppException>(() => manager.ApplyFlagConfiguration(ApplicationContracts.ApplicationGuid("Other"), flags, CancellationToken.None));
            await manager.ApplyFlagConfiguration(ApplicationContracts.ApplicationGuid("SupportAssist"), flags, new CancellationTokenSource(10000).Token);

            Assert.True(await manager.IsMidnightTransmissionEnabledAsync(CancellationToken.None));
            Assert.False(await manager.IsRealtimeTransmissionEnabledAsync(CancellationToken.None));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task MidnightRunMissedWhileDownIsMadeUpWhenTheOrchestratorSchedulesIt()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(data, "Scheduler"));
        File.WriteAllText(Path.Combine(data, "Scheduler", "RENLABEX-MidnightEvent.lastrun"), DateTime.UtcNow.AddDays(-3).ToString("o"));
        var agent = Start(data, "Torritix.Client.Framework.Plugin.Scheduler.dll");
        try
        {
            AgentInstance.Current = agent;
            var run = new TaskCompletionSource<SchedulerInvocationDetails>();
            using var scheduler = new Torritix.RENLABEX.Orchestration.Classes.Scheduler(agent.PluginManager.FindPluginByType<IScheduler>());
            scheduler.ScheduleMidnightEvent(details => run.TrySetResult(details));

            var details = await run.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(ExecutionType.Initialization, details.ExecutionType);
            Assert.Equal(DateTime.Today.ToUniversalTime(), details.IntendedExecutionTimeUTC);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task ConsentPluginAnswersFromHklmAndLeavesTheConsoleChoiceInTheTelemetryFolder()
    {
        var agent = Start(Directory.CreateTempSubdirectory().FullName, "Torritix.Client.Framework.Plugin.TelemetryConsent.dll");
        try
        {
            // Reached as the Transmission Manager (122) reaches it; HKLM can't be read here, so no consent.
            Assert.False(await agent.Create<ITelemetryConsent>().GetTelemetryConsentAsync());

            // The console's choice (031) lands in the telemetry files the preferences seeding (083) reads.
            await agent.PluginManager.FindPluginByType<ITelemetryConsentUpdateUnelevated>().UpdateTelemetryConsentUnelevatedAsync(true, CancellationToken.None);
            Assert.Equal(TelemetryParseResponse.Consent, TelemetryFileTracker.ParseTelemetryFiles(null, null));
        }
        finally
        {
            agent.StopThread();
            File.Delete(Path.Combine(TelemetryFileTracker.DefaultFolder, "TelemetryConsentPreference.json"));
        }
    }

    [Fact]
    public void ConsentPluginParametersFromTheAgentGiveTheFileSystemAndTheSessionUserLookup()
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid()) { ProductName = "DTP Tests", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName });
        var parameters = new BELVEDOR.TelemetryConsentPlugin.TelemetryConsentPluginParams(agent);
        try
        {
            Assert.True(parameters.FileSystem.DirectoryExists(Path.GetTempPath()));
            Assert.NotNull(parameters.GetSidForSessionIdFunc);
        }
        finally
        {
            parameters.FileSystemWatcherWrapper.Dispose();
            parameters.RegistryHelper.Dispose();
        }
    }

    [Fact]
    public async Task AnAnalyticsRegistrationTheHandlerRefusedIsTriedAgain()
    {
        var executor = new AnalyticsExecutor(DispatchProxy.Create<Torritix.TechHub.Analytics.IClientRequestHandler, RefusingOnceHandler>(), null);
        var app = ApplicationContracts.ApplicationGuid("SupportAssist");

        Assert.False(await executor.RegisterAsync(app, CancellationToken.None));
        Assert.False(executor.IsRegistered(app));
        Assert.True(await executor.RegisterAsync(app, CancellationToken.None));
    }

    /// <summary>An analytics request handler that refuses the first registration and takes the next.</summary>
    public class RefusingOnceHandler : DispatchProxy
    {
        private int _registrations;
        protected override object? Invoke(MethodInfo? method, object?[]? args)
            => method!.Name == "RegisterAsync" ? Task.FromResult(++_registrations > 1) : throw new NotSupportedException();
    }
}

/// <summary>Stands for the telemetry consent plugin, with consent given (068's reads HKLM, so gives none here).</summary>
[Plugin("{3B0E026C-40B7-4914-9067-42BEDCE5609F}", "TestTelemetryConsent")]
public class TestTelemetryConsent(IAgent agent) : BaseAgentPlugin(agent, "Consent"), ITelemetryConsent
{
    public event EventHandler TelemetryConsentChanged { add { } remove { } }

    public Task<bool> GetTelemetryConsentAsync() => Task.FromResult(true);
}

/// <summary>Stands for the transmission request handler's configuration side (111).</summary>
[Plugin("{0b1d6f3e-8a24-4c57-9e61-2f7a5c3d8b90}", "TestTransmissionConfiguration")]
public class TestTransmissionConfiguration : IAgentPlugin, Torritix.TechHub.Transmission.IConfigurationRequestHandler
{
    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(TestTransmissionConfiguration) };
    public void OnStartPlugin() { }
    public void OnStopPlugin() { }
    public Task SetTransmissionPrivacyModeAsync(TransmissionPrivacyMode privacyMode, CancellationToken ct) => Task.CompletedTask;
    public Task<TransmissionPrivacyMode> GetTransmissionPrivacyModeAsync(CancellationToken ct) => Task.FromResult(TransmissionPrivacyMode.Disabled);
    public Task ApplyProxySettingsAsync(NetworkProxySettings proxySettings, CancellationToken ct) => throw new NotSupportedException();
    public Task ResetProxySettingsAsync(CancellationToken ct) => throw new NotSupportedException();
}
