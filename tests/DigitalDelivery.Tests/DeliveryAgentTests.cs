using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI;
using Torritix.D3.WinSvc.Plugins.SAPlugin.Repository;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace DigitalDelivery.Tests
{
    /// <summary>The D3 agent with the service plugin (128), started as 090 starts it; its database is the one in the D3 data folder.</summary>
    public sealed class D3AgentFixture : IDisposable
    {
        public Agent Agent { get; }
        public IDeliveryAgentPlugin Plugin { get; }
        public ClientDataRepository Repository { get; } = new ClientDataRepository(Path.Combine(Torritix.D3.Core.Constants.File.D3Path, DependencyInjector.DatabaseFileName));

        public D3AgentFixture()
        {
            // The data folder as 090's start creates it, and a fresh client database in it, so no download left from an earlier run is queued again at start.
            Torritix.D3.Core.Helpers.FileUtils.CreateSecureDirectory(Torritix.D3.Core.Constants.File.D3Path);
            File.Delete(Repository.DbName);
            Agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            { ProductName = "D3AgentTests", AgentDataDirectory = Path.GetTempPath(), PluginWildcards = new[] { "Torritix.Digital.Delivery.SvcPlugin.dll" } });
            var started = new ManualResetEventSlim();
            Agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            Agent.StartThread();
            started.Wait(TimeSpan.FromSeconds(30));
            Plugin = Agent.PluginManager.FindPluginByType<IDeliveryAgentPlugin>();
            for (var i = 0; i < 300 && !Plugin.GetIsServiceInitializedAsync().Result; i++)
                Thread.Sleep(100);
        }

        /// <summary>An entitlement with guidance, written as the SA plugin writes what the guidance service sends.</summary>
        public async Task<Guid> AddGuidanceEntitlementAsync(string name)
        {
            var update = new RepositoryUpdate(Repository, D3Host.Log, new PlatinumEventSender());
            await update.AddNewRecords(new GuidanceListJson { guidanceInstances = new[] { new GuidanceJson { name = name, header = "Get " + name, subHeader = "Steps",
                goToUrl = "https://app.example/" + name, stepGroups = new[] { new StepGroupJson { title = "Install", steps = new[] { "one", "two" } } } } } }, "en");
            return Repository.Select<ClientApplication>().Single(a => a.Name == name).MessageId;
        }

        public void Dispose() => Agent.StopThread();
    }

    public partial class DeliveryAgentTests : IClassFixture<D3AgentFixture>
    {
        readonly D3AgentFixture _d3;
        public DeliveryAgentTests(D3AgentFixture d3) => _d3 = d3;

        [Fact]
        public async Task EntitlementsAndTheirGuidanceComeFromTheDatabase()
        {
            var id = await _d3.AddGuidanceEntitlementAsync("App " + Guid.NewGuid());

            var entitlements = await _d3.Plugin.GetEntitlementsAsync(WhichEntitlements.All);
            var guidance = await _d3.Plugin.GetGuidanceAsync(id);

            Assert.Contains(entitlements, e => e.Id == id);
            Assert.Equal(new[] { "one", "two" }, guidance.StepGroups.Single().Steps.Select(s => s.Text));
            Assert.NotEqual(PurchasedAppsViewMode.NoEntitlements, await _d3.Plugin.GetPurchasedAppsViewModeAsync());
        }

        [Fact]
        public async Task TheToastsSnoozeIsKeptOnTheNotifications()
        {
            var id = await _d3.AddGuidanceEntitlementAsync("App " + Guid.NewGuid());
            var response = _d3.Agent.PluginManager.FindPluginByType<BELVEDOR.Manager.Interfaces.INotificationResponse>();

            await response.NotificationActivated(new BELVEDOR.Manager.Interfaces.UserAction(Guid.Empty, Guid.NewGuid(), "S-1-5-21",
                new() { ["Snooze"] = "240", ["notificationType"] = "FirstEntitlementNotification" }), CancellationToken.None);

            for (var i = 0; i < 50 && await _d3.Plugin.GetSnoozeSelectedIndex() != 2; i++)
                await Task.Delay(100);
            Assert.Equal(2, await _d3.Plugin.GetSnoozeSelectedIndex());
            for (var i = 0; i < 50 && _d3.Repository.Select<Notification>().Single(n => n.MessageId == id).NextDisplayTime < DateTime.UtcNow.AddHours(3.9); i++)
                await Task.Delay(100);
            Assert.InRange(_d3.Repository.Select<Notification>().Single(n => n.MessageId == id).NextDisplayTime.Value, DateTime.UtcNow.AddHours(3.9), DateTime.UtcNow.AddHours(4.1));
        }

        [Fact]
        public async Task DownloadAndInstallIsQueuedPausedResumedAndCancelledWithStatusEvents()
        {
            var id = await _d3.AddGuidanceEntitlementAsync("App " + Guid.NewGuid());
            var statuses = new BlockingCollection<DownloadAndInstallStatus>();
            EventHandler<DownloadAndInstallStatusArgs> onStatus = (_, e) => { if (e.Id == id) statuses.Add(e.Status); };
            _d3.Plugin.DownloadAndInstallStatusChangeEvent += onStatus;

            await _d3.Plugin.StartDownloadAndInstallAsync(id);
            Next(statuses, DownloadAndInstallStatus.DownloadStarted);
            await _d3.Plugin.PauseDownloadAndInstallAsync(id);
            Next(statuses, DownloadAndInstallStatus.DownloadPausing);
            await _d3.Plugin.ResumeDownloadAndInstallAsync(id);
            Next(statuses, DownloadAndInstallStatus.DownloadStarted);
            await _d3.Plugin.CancelDownload(id);
            Next(statuses, DownloadAndInstallStatus.DownloadCanceled);

            _d3.Plugin.DownloadAndInstallStatusChangeEvent -= onStatus;
        }

        [Fact]
        public async Task PendingAndPausedDownloadsIncludeAPausedDownload()
        {
            // An entitlement whose download is paused, as the entitlement check and the download plugin leave it.
            var id = Guid.NewGuid();
            await _d3.Repository.InsertAsync(new ClientApplication { MessageId = id, Name = "App " + id, ApplicationStatus = Torritix.D3.Core.ClientApplicationStatus.DownloadPaused });
            await _d3.Repository.InsertAsync(new Notification { MessageId = id, AppTitle = "App " + id, NextDisplayTime = DateTime.UtcNow, CreateDate = DateTime.Now });
            await _d3.Repository.InsertAsync(new Download { MessageId = id.ToString(), Status = Torritix.D3.Core.DownloadStatus.Paused, DownloadProgress = 50 });

            var entitlements = await _d3.Plugin.GetEntitlementsAsync(WhichEntitlements.OnlyPendingAndPausedDownloads);

            Assert.Contains(entitlements, e => e.Id == id && e.Status == EntitlementStatus.Paused);
        }

        static void Next(BlockingCollection<DownloadAndInstallStatus> statuses, DownloadAndInstallStatus expected)
        {
            while (statuses.TryTake(out var status, 10000))
                if (status == expected)
                    return;
            Assert.Fail($"no {expected} event");
        }
    }
}
