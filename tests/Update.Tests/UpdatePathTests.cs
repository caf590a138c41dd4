using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Plugin.Update.Contract;
using Torritix.Client.Framework.Plugin.Update.Contract.Common;
using Torritix.DCF.UA.Bradbury.API.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Models;
using Torritix.DCF.UA.Bradbury.API.Plugin.Proxy;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.UnifiedAgent.Common;
using UpdateCatalogServer;
using Xunit;
using Agent = Torritix.Client.Framework.Agent.Agent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Update.Tests
{
    public class UpdatePathTests : IDisposable
    {
        private static readonly ApplicationInfo App = new ApplicationInfo("Update.Tests", "1.0.0", false);
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;
        private readonly CatalogServer _Server;

        public UpdatePathTests()
        {
            File.WriteAllText(Path.Combine(_Folder, "CatalogIndex.xml"), "<Catalog />");
            File.WriteAllBytes(Path.Combine(_Folder, "Package.exe"), new byte[] { 0x4D, 0x5A, 0, 0 });
            _Server = new CatalogServer(_Folder, FreePort());
            BradburyOperations.CatalogLocation = new Uri(_Server.BaseUri, "CatalogIndex.xml");
            BradburyOperations.DownloadFolder = Path.Combine(_Folder, "Downloads");
        }

        [Fact]
        public async Task CheckRecordsLastCheckAndUnsignedPackagesStopAtVerification()
        {
            using Agent agent = Start();
            IBradburyAPIs api = agent.PluginManager.FindPluginByType<IBradburyAPIs>();
            Assert.Equal(DateTime.MinValue, await api.GetLastCheckForUpdateAsync("r1", App));

            OperationProgressChangedEventArgs check = await Final(api, "r1", () => api.GetApplicableUpdatesDataAsync("r1", App));
            Assert.Equal(BradburyOperations.ErrorCatalog, check.ErrorInfo.Code);
            Assert.True(await api.GetLastCheckForUpdateAsync("r1", App) > DateTime.Now.AddMinutes(-1));

            File.WriteAllText(Path.Combine(_Folder, "Catalog.xml"), "<Manifest>" + CatalogApplicabilityTests.Component(Guid.NewGuid().ToString(), "R1", "2.0", @"<Device componentID=""100"" />") + "</Manifest>");
            File.WriteAllText(Path.Combine(_Folder, "Inventory.xml"), CatalogApplicabilityTests.Inventory);
            ServiceCfg.IsXMLEnabled = true;
            ServiceCfg.DemoMode.IsEnabled = true;
            ServiceCfg.DemoMode.InventoryFile = Path.Combine(_Folder, "Inventory.xml");
            check = await Final(api, "r5", () => api.GetApplicableUpdatesDataAsync("r5", App, catalogLocation: new Uri(_Server.BaseUri, "Catalog.xml")));
            Assert.Equal("R1", Assert.Single(check.ExtendedApplicableUpdatesData.PdkUpdates).ReleaseId);

            var package = new TorritixUpdatePackageInfo { ReleaseId = "R1", Name = "Package", Path = new Uri(_Server.BaseUri, "Package.exe") };
            OperationProgressChangedEventArgs applied = await Final(api, "r2", () => api.ApplyUpdatesAsync("r2", App, new List<TorritixUpdatePackageInfo> { package }));
            Assert.Equal(BradburyOperations.ErrorVerification, Assert.Single(applied.ExtendedUpdatesApplyResult.UpdateComponentApplyResultList).Code);
            Assert.True(File.Exists(Path.Combine(_Folder, "Downloads", "Package.exe")));
            Assert.Empty(await api.GetInstalledComponentListAsync("r2", App));
            agent.StopThread();
        }

        [Fact]
        public async Task CancelEndsTheRunningOperation()
        {
            using Agent agent = Start();
            IBradburyAPIs api = agent.PluginManager.FindPluginByType<IBradburyAPIs>();
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Uri catalog = new Uri($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/CatalogIndex.xml");
                Task<OperationProgressChangedEventArgs> final = Final(api, "r3", () => api.GetApplicableUpdatesDataAsync("r3", App, catalogLocation: catalog));
                while ((await api.CheckServiceStateAsync()).ServiceState != Torritix.DCF.UA.Bradbury.APIs.Enums.ServiceStates.Busy)
                    await Task.Delay(10);
                await api.CancelCurrentOperationAsync("r3", App);
                Assert.Equal(BradburyOperations.ErrorCancelled, (await final).ErrorInfo.Code);
            }
            finally
            {
                silent.Stop();
            }
            agent.StopThread();
        }

        [Fact]
        public async Task FirstConsentIsRecordedAndDisablingHoldsSelfUpdateBack()
        {
            using (Agent agent = Start())
            {
                IUpdate update = agent.PluginManager.FindPluginByType<IUpdate>();
                await update.SetConsent("component-1", UpdateUserConsent.Approved);
                Assert.Equal(UpdateUserConsent.Approved, await update.GetConsent("component-1"));
                Assert.Equal(UpdateUserConsent.Unknown, await update.GetConsent("component-2"));

                await update.Enable();
                await update.Disable(TimeSpan.FromHours(1));
                agent.StopThread();
            }
            var selfUpdateApp = new ApplicationInfo("RalveZa Self Update Plugin", "1.0.0", false);
            DateTime before = DateTime.Now;
            using (Agent agent = Start())
            {
                IBradburyAPIs api = agent.PluginManager.FindPluginByType<IBradburyAPIs>();
                await Task.Delay(500);
                Assert.True(await api.GetLastCheckForUpdateAsync("r4", selfUpdateApp) < before);
                await agent.PluginManager.FindPluginByType<IUpdate>().Disable(DateTime.Now.AddSeconds(-1));
                agent.StopThread();
            }
            using (Agent agent = Start())
            {
                IBradburyAPIs api = agent.PluginManager.FindPluginByType<IBradburyAPIs>();
                DateTime deadline = DateTime.Now.AddSeconds(10);
                while (await api.GetLastCheckForUpdateAsync("r4", selfUpdateApp) < before && DateTime.Now < deadline)
                    await Task.Delay(50);
                Assert.True(await api.GetLastCheckForUpdateAsync("r4", selfUpdateApp) > before);
                agent.StopThread();
            }
        }

        private Agent Start()
        {
            var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "Update.Tests",
                AgentDataDirectory = _Folder,
                PluginWildcards = new[] { "Torritix.UnifiedAgent.Bradbury.API.Plugin.dll", "Torritix.Client.Framework.Plugin.Update.dll", "Update.Tests.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            Assert.True(started.Wait(10000));
            return agent;
        }

        private static async Task<OperationProgressChangedEventArgs> Final(IBradburyAPIs api, string request, Func<Task> operation)
        {
            var final = new TaskCompletionSource<OperationProgressChangedEventArgs>();
            EventHandler<OperationProgressChangedEventArgs> handler = (_, e) => { if (e.IsFinalResponse && e.ClientRequestID == request) final.TrySetResult(e); };
            api.RaiseProgressChangedEvent += handler;
            try
            {
                await operation();
                return await final.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally
            {
                api.RaiseProgressChangedEvent -= handler;
            }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            ServiceCfg.IsXMLEnabled = false;
            ServiceCfg.DemoMode.IsEnabled = false;
            _Server.Dispose();
            Directory.Delete(_Folder, true);
        }
    }

    /// <summary>
    /// The Platinum client request handler the Bradbury API plugin requires: the real one (127) needs the transmission
    /// manager, which is not in this build.
    /// </summary>
    [Plugin("{42634013-56b7-49ee-a4d6-15f8b83185bb}", "PlatinumClientRequestHandler")]
    public class PlatinumClientRequestHandler : IPlatinumClientRequestHandler
    {
        Task<TransmissionId> IPlatinumClientRequestHandler.LogEventAsync(PlatinumConfiguration c, string tag, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.LogEventAsync(PlatinumConfiguration c, string tag, bool v, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.LogEventAsync(PlatinumConfiguration c, string tag, double v, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.LogEventAsync(PlatinumConfiguration c, string tag, string v, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.LogEventAsync(PlatinumConfiguration c, string tag, IEnumerable<KeyValuePair<string, string>> v, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.OneTimePingAsync(PlatinumConfiguration c, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.HeartbeatAsync(PlatinumConfiguration c, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionId> IPlatinumClientRequestHandler.UploadTextLogFileAsync(PlatinumConfiguration c, string path, IEnumerable<KeyValuePair<string, string>> m, DataClassificationId d, CancellationToken ct) => throw new NotSupportedException();
        Task IPlatinumClientRequestHandler.RegisterObserverAsync(ClientAppId app, IObserver<TransmissionStatus> o, CancellationToken ct) => throw new NotSupportedException();
        Task IPlatinumClientRequestHandler.SubscribeToTransmissionUpdatesAsync(ClientAppId app, TransmissionId t, CancellationToken ct) => throw new NotSupportedException();
        Task IPlatinumClientRequestHandler.UnsubscribeFromTransmissionUpdatesAsync(ClientAppId app, TransmissionId t, CancellationToken ct) => throw new NotSupportedException();
        Task IPlatinumClientRequestHandler.UnregisterObserverAsync(ClientAppId app, CancellationToken ct) => throw new NotSupportedException();
        Task<IEnumerable<TransmissionStatus>> IPlatinumClientRequestHandler.GetCurrentTransmissionStatusAsync(ClientAppId app, CancellationToken ct) => throw new NotSupportedException();
        Task<TransmissionStatus> IPlatinumClientRequestHandler.QueryCurrentTransmissionStatusAsync(ClientAppId app, TransmissionId t, CancellationToken ct) => throw new NotSupportedException();
        Task<string> IPlatinumClientRequestHandler.GetApplicationNameAsync(ClientAppId app, CancellationToken ct) => throw new NotSupportedException();
    }
}
