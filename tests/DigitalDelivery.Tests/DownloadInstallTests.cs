using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Torritix.D3.Core;
using Torritix.D3.Core.Models;
using Torritix.Digital.Delivery.Core.D3MessageData;
using UpdateCatalogServer;
using Xunit;

namespace DigitalDelivery.Tests
{
    /// <summary>Entitlements downloaded from a folder served on 127.0.0.1 and installed by the D3 download and install plugins, through 128.</summary>
    public partial class DeliveryAgentTests
    {
        static readonly string Served = Directory.CreateTempSubdirectory().FullName;
        static readonly CatalogServer Server = new CatalogServer(Served, FreePort());

        [Fact]
        public async Task AnEntitlementIsDownloadedAndInstalledByItsInstaller()
        {
            var (app, installer, mark, statuses) = await StartEntitlementAsync(true);

            Next(statuses, DownloadAndInstallStatus.Downloaded);
            // No failure is shown while the installer runs.
            Assert.Equal(DownloadAndInstallStatus.Installed, statuses.GetConsumingEnumerable(new CancellationTokenSource(10000).Token)
                .First(s => s != DownloadAndInstallStatus.Downloaded && s != DownloadAndInstallStatus.Installing));

            Assert.Equal("package " + app.Name, File.ReadAllText(mark));
            Assert.Equal(ClientApplicationStatus.InstallSucceeded, _d3.Repository.Select<ClientApplication>().Single(a => a.MessageId == app.MessageId).ApplicationStatus);
            Directory.Delete(Path.GetDirectoryName(installer), true);
        }

        [Fact]
        public async Task AHashMismatchIsRefusedAndTheInstallerDoesNotRun()
        {
            var (app, installer, mark, statuses) = await StartEntitlementAsync(false);

            Next(statuses, DownloadAndInstallStatus.Downloaded);
            Next(statuses, DownloadAndInstallStatus.Error);

            Assert.Equal(ClientApplicationStatus.HashFailedValidation, _d3.Repository.Select<ClientApplication>().Single(a => a.MessageId == app.MessageId).ApplicationStatus);
            Assert.False(File.Exists(mark));
            Directory.Delete(Path.GetDirectoryName(installer), true);
        }

        [Fact]
        public async Task ACancelledDownloadStopsRemovesItsPartialFileAndEndsNotDownloaded()
        {
            using var listener = new HttpListener();
            var url = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(url);
            listener.Start();
            _ = Task.Run(async () =>
            {
                // Ten bytes of a thousand, then the transfer hangs.
                var context = await listener.GetContextAsync();
                context.Response.ContentLength64 = 1000;
                await context.Response.OutputStream.WriteAsync(new byte[10]);
            });
            var (app, installer, _, statuses) = await StartEntitlementAsync(true, url);
            var partial = Path.Combine(Path.GetDirectoryName(installer), app.DownloadFileName);
            for (var i = 0; i < 100 && !(File.Exists(partial) && new FileInfo(partial).Length == 10); i++)
                await Task.Delay(100);

            await _d3.Plugin.CancelDownload(app.MessageId);

            Assert.False(File.Exists(partial));
            Next(statuses, DownloadAndInstallStatus.Canceled);
            // The entitlement ends shown as not downloaded (its Download button), not as downloading.
            await Task.Delay(2000);
            Assert.Equal(DownloadAndInstallStatus.Unknown, statuses.Last());
            Directory.Delete(Path.GetDirectoryName(installer), true);
        }

        /// <summary>Serves the entitlement's package, writes its installer (a script that copies the package to the mark file) into its download folder and starts it.</summary>
        async Task<(ClientApplication, string, string, BlockingCollection<DownloadAndInstallStatus>)> StartEntitlementAsync(bool hashMatches, string url = null)
        {
            var app = new ClientApplication { MessageId = Guid.NewGuid(), Name = "App " + Guid.NewGuid(), DownloadFileName = "app.pkg", InstallerName = "setup.sh", IsSilentInstall = true };
            var package = "package " + app.Name;
            File.WriteAllText(Path.Combine(Served, app.MessageId + ".pkg"), package);
            app.DownloadFileUrl = url ?? new Uri(Server.BaseUri, app.MessageId + ".pkg").ToString();
            app.Hash = hashMatches ? Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(package))) : new string('0', 64);
            var mark = app.SilentCommandArgs = Path.Combine(Served, app.MessageId + ".mark");
            var installer = Path.Combine(Directory.CreateDirectory(Path.Combine(Torritix.D3.Core.Constants.File.DownloadsPath, app.Name)).FullName, app.InstallerName);
            File.WriteAllText(installer, "#!/bin/sh\ncat app.pkg > \"$1\"\n");
            File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            await _d3.Repository.InsertAsync(app);

            var statuses = new BlockingCollection<DownloadAndInstallStatus>();
            _d3.Plugin.DownloadAndInstallStatusChangeEvent += (_, e) => { if (e.Id == app.MessageId) statuses.Add(e.Status); };
            await _d3.Plugin.StartDownloadAndInstallAsync(app.MessageId);
            return (app, installer, mark, statuses);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
