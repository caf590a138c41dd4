using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EntitlementService;
using Newtonsoft.Json.Linq;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Models;
using Torritix.D3.WinSvc.PluginManager;
using Torritix.D3.WinSvc.Plugins.CirrusPlugin;
using Torritix.Digital.Delivery.Core.Interfaces;
using Xunit;

namespace DigitalDelivery.Tests
{
    /// <summary>
    /// The CirrusPlugin run through the D3 loader by the names 128 uses, against the entitlement stand-in (port 4011,
    /// where LocalMock points). In the agent's test class, so the stand-in's port is never used twice at once; each
    /// test asks for its own service tag, so other tests' plugin runs find no entitlement there.
    /// </summary>
    public partial class DeliveryAgentTests
    {
        const string Cirrus = "Torritix.D3.WinSvc.Plugins.CirrusPlugin.CirrusPlugin";

        static EntitlementServer StartEntitlementService()
        {
            Environment.SetEnvironmentVariable("Debug_UseSWAServerEnv", "LocalMock");
            var server = new EntitlementServer(4011);
            server.Start();
            return server;
        }

        static JObject Entitlement(Guid id) => JObject.FromObject(new { entitlementId = id, name = "App " + id, downloadFileName = "setup.exe",
            downloadFileUrl = "http://127.0.0.1:4011/files/setup.exe", installerName = "setup.exe", silentCommandArgs = "/quiet", hash = "00" });

        [Fact]
        public async Task TheEntitlementCheckWritesAnEntitlementThat128Lists()
        {
            using var server = StartEntitlementService();
            var id = Guid.NewGuid();
            server.Add(id.ToString(), Entitlement(id));
            var host = new D3Host(_d3.Repository);
            host.Network.ServiceTag = id.ToString();
            await host.Plugin<CirrusPlugin>().Register();

            host.Container.GetExportedValue<ILoader>().SyncExecute(Cirrus, Cirrus + "Task", false);

            Assert.Contains(await _d3.Plugin.GetEntitlementsAsync(WhichEntitlements.All), e => e.Id == id && e.AppTitle == "App " + id);
            Assert.Equal("/quiet", _d3.Repository.Select<ClientApplication>().Single(a => a.MessageId == id).SilentCommandArgs);
            Assert.Equal(1, host.Registry.GetSetting(RegistrySettings.EntitlementCheckComplete, 0));
        }

        [Fact]
        public async Task WithNoEntitlementTheCheckWritesNone()
        {
            using var server = StartEntitlementService();
            var host = new D3Host();
            host.Network.ServiceTag = Guid.NewGuid().ToString();
            await host.Plugin<CirrusPlugin>().Register();

            host.Container.GetExportedValue<ILoader>().SyncExecute(Cirrus, Cirrus + "Task", false);

            Assert.Empty(host.Repository.Select<ClientApplication>());
            Assert.Equal(1, host.Registry.GetSetting(RegistrySettings.EntitlementCheckComplete, 0));
        }

        [Fact]
        public async Task ADownloadRequestGetsANewAddressAndStatusesAreSent()
        {
            using var server = StartEntitlementService();
            var id = Guid.NewGuid();
            server.Add(id.ToString(), Entitlement(id));
            var host = new D3Host();
            host.Network.ServiceTag = id.ToString();
            await host.Plugin<CirrusPlugin>().Register();
            var loader = host.Container.GetExportedValue<ILoader>();
            loader.SyncExecute(Cirrus, Cirrus + "Task", false);
            await host.Repository.InsertAsync(new Download { MessageId = id.ToString(), Url = "http://127.0.0.1:4011/files/setup.exe", Status = DownloadStatus.Error });

            loader.SyncExecute(Cirrus, Cirrus + "Task", new PluginContext { Parameters = new Dictionary<string, object> { { "Download", id.ToString() } } }, false);
            loader.SyncExecute(Cirrus, Cirrus + "StatusTask", false);

            var url = host.Repository.Select<ClientApplication>().Single().DownloadFileUrl;
            Assert.StartsWith("http://127.0.0.1:4011/files/setup.exe?auth=", url);
            Assert.Equal(url, host.Repository.Select<Download>().Single().Url);
            Assert.Equal("Error", (string)server.Statuses[id.ToString()]["downloadStatus"]);
        }
    }
}
