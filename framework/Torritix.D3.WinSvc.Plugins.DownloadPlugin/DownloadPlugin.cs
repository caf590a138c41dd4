using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.Plugins.DownloadPlugin
{
    /// <summary>Downloads an entitlement's file (D3Service runs these tasks through the loader by name).</summary>
    [Export(typeof(Plugin))]
    public sealed class DownloadPlugin : Plugin
    {
        [ImportingConstructor]
        public DownloadPlugin(IClientDataRepository repository, ILog log) : base(repository, log)
        {
            Tasks = new List<PluginTask>
            {
                new DownloadPluginTask(repository, log),
                new DownloadPluginPauseDownloadsTask(repository, log),
                new DownloadPluginResumeDownloadsTask(repository, log),
                new DownloadPluginCancelDownloadsTask(repository, log)
            };
        }
    }

    /// <summary>
    /// The transfer itself and the records it keeps: the entitlement's Download row (Status, DownloadProgress,
    /// Url, LocalLocation) and its ClientApplication's status. A transfer runs inside its SyncExecute call;
    /// pause and cancel come as other calls on other threads: they stop it through <see cref="Running"/>, and the
    /// transfer writes their status before its call returns, so D3Service reads it there.
    /// </summary>
    public abstract class DownloadTaskBase : PluginTask
    {
        protected sealed class Transfer
        {
            public readonly CancellationTokenSource Stop = new CancellationTokenSource();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public DownloadStatus StopAs;
        }

        static readonly HttpClient Client = new HttpClient();
        protected static readonly ConcurrentDictionary<string, Transfer> Running = new();

        protected DownloadTaskBase(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        /// <summary>The MessageId parameter: one id, or a list of them (pause, cancel).</summary>
        protected static IEnumerable<string> Ids(PluginContext context) => context?.Parameters.GetValueOrDefault("MessageId") switch
        {
            null => Enumerable.Empty<string>(),
            IEnumerable<Guid> ids => ids.Select(i => i.ToString()),
            var id => new[] { id.ToString() }
        };

        protected Download DownloadRow(string id) => Repository.Where<Download>(d => d.MessageId == id).FirstOrDefault();

        void SetAppStatus(string id, ClientApplicationStatus status)
        {
            var app = Repository.Select<ClientApplication>().FirstOrDefault(a => a.MessageId.ToString() == id);
            if (app == null)
                return;
            app.ApplicationStatus = status;
            Repository.Update(app);
        }

        /// <summary>Pauses (keeps the partial file) or cancels (removes it) each download: a running one stops and writes it.</summary>
        protected RulesetResult StopAll(PluginContext context, DownloadStatus status)
        {
            foreach (var id in Ids(context))
            {
                if (Running.TryGetValue(id, out var transfer))
                {
                    transfer.StopAs = status;
                    transfer.Stop.Cancel();
                    transfer.Done.Wait();
                }
                else if (DownloadRow(id) is Download download && download.Status != DownloadStatus.Completed)
                    Stopped(download, status);
            }
            return new RulesetResult { Outcome = RuleOutcomes.Pass };
        }

        void Stopped(Download download, DownloadStatus status)
        {
            if (status == DownloadStatus.Cancelled)
            {
                if (File.Exists(download.LocalLocation))
                    File.Delete(download.LocalLocation);
                download.DownloadProgress = 0;
            }
            download.Status = status;
            Repository.Update(download);
            SetAppStatus(download.MessageId, status == DownloadStatus.Paused ? ClientApplicationStatus.DownloadPaused : ClientApplicationStatus.NotDownloaded);
        }

        /// <summary>Fetches url to path; resume goes on from a partial file with a Range request.</summary>
        protected async Task<RulesetResult> Fetch(string id, string path, string url, bool resume)
        {
            var download = DownloadRow(id) ?? new Download { MessageId = id, CreateDate = DateTime.UtcNow };
            download.Url = url;
            download.LocalLocation = path;
            download.Status = DownloadStatus.Downloading;
            download.UpdateDate = DateTime.UtcNow;
            Repository.Update(download);
            SetAppStatus(id, ClientApplicationStatus.DownloadStarted);

            var transfer = new Transfer();
            Running[id] = transfer;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var from = resume && File.Exists(path) ? new FileInfo(path).Length : 0;
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (from > 0)
                    request.Headers.Range = new RangeHeaderValue(from, null);
                using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, transfer.Stop.Token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                // A server that ignores the range sends the whole file again.
                if (response.StatusCode != HttpStatusCode.PartialContent)
                    from = 0;
                var total = from + response.Content.Headers.ContentLength;
                using (var file = new FileStream(path, from > 0 ? FileMode.Append : FileMode.Create))
                using (var body = await response.Content.ReadAsStreamAsync(transfer.Stop.Token).ConfigureAwait(false))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await body.ReadAsync(buffer, transfer.Stop.Token).ConfigureAwait(false)) > 0)
                    {
                        await file.WriteAsync(buffer.AsMemory(0, read), transfer.Stop.Token).ConfigureAwait(false);
                        var progress = total > 0 ? (int)(file.Length * 100 / total) : download.DownloadProgress;
                        if (progress != download.DownloadProgress)
                        {
                            download.DownloadProgress = progress;
                            Repository.Update(download);
                        }
                    }
                }
                download.Status = DownloadStatus.Completed;
                download.DownloadProgress = 100;
                Repository.Update(download);
                SetAppStatus(id, ClientApplicationStatus.DownloadCompleted);
                Log?.Info($"DownloadTaskBase - Fetch - {id} downloaded to {path}");
                return new RulesetResult { Outcome = RuleOutcomes.Pass };
            }
            catch (Exception) when (transfer.Stop.IsCancellationRequested)
            {
                Stopped(download, transfer.StopAs);
                return new RulesetResult { Outcome = RuleOutcomes.Fail };
            }
            catch (Exception ex)
            {
                // Error is what GetDownloadProgressAsync retries, asking for a new address, up to its limit.
                Log?.Error(ex, $"DownloadTaskBase - Fetch - {id} from {url} failed");
                download.Status = DownloadStatus.Error;
                download.DownloadProgress = 0;
                Repository.Update(download);
                SetAppStatus(id, ClientApplicationStatus.DownloadFailed);
                return new RulesetResult { Outcome = RuleOutcomes.Fail };
            }
            finally
            {
                Running.TryRemove(new KeyValuePair<string, Transfer>(id, transfer));
                transfer.Done.Set();
            }
        }
    }

    public sealed class DownloadPluginTask : DownloadTaskBase
    {
        public DownloadPluginTask(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        // The scheduler also runs every task once at start, without parameters: then there is nothing to fetch.
        protected override Task<RulesetResult> ExecuteTask(PluginContext context = null) => Ids(context).FirstOrDefault() is string id
            ? Fetch(id, (string)context.Parameters["LocalLocation"], (string)context.Parameters["Url"], false)
            : Task.FromResult(new RulesetResult { Outcome = RuleOutcomes.Fail });
    }

    public sealed class DownloadPluginPauseDownloadsTask : DownloadTaskBase
    {
        public DownloadPluginPauseDownloadsTask(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        protected override Task<RulesetResult> ExecuteTask(PluginContext context = null) => Task.FromResult(StopAll(context, DownloadStatus.Paused));
    }

    public sealed class DownloadPluginResumeDownloadsTask : DownloadTaskBase
    {
        public DownloadPluginResumeDownloadsTask(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        // Goes on where the Download row's partial file stops; a transfer still running goes on by itself.
        protected override async Task<RulesetResult> ExecuteTask(PluginContext context = null)
        {
            var result = new RulesetResult { Outcome = RuleOutcomes.Pass };
            foreach (var id in Ids(context))
            {
                var download = DownloadRow(id);
                if (download != null && download.Status != DownloadStatus.Completed && !Running.ContainsKey(id))
                    result = await Fetch(id, download.LocalLocation, (string)context.Parameters["Url"], true).ConfigureAwait(false);
            }
            return result;
        }
    }

    public sealed class DownloadPluginCancelDownloadsTask : DownloadTaskBase
    {
        public DownloadPluginCancelDownloadsTask(IClientDataRepository repository, ILog log) : base(repository, log)
        {
        }

        protected override Task<RulesetResult> ExecuteTask(PluginContext context = null) => Task.FromResult(StopAll(context, DownloadStatus.Cancelled));
    }
}
