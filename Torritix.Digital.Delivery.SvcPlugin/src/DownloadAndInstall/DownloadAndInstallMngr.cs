/*
 * Coordinates downloading and installing entitlements through the ID3Service, using two background
 * polling loops started by the constructor. One loop pulls request contexts from a keyed download
 * queue and runs the matching download, reinstall or resume flow. The other takes completed
 * downloads from a first-in-first-out install queue and installs them one at a time. Public
 * request methods only add or update queue entries, so callers return at once while the loops do
 * the work. Each flow polls the service every few hundred milliseconds and turns progress into
 * DownloadAndInstallStatusArgs events, while a per-entitlement cancellation source marks work in
 * flight and a shared shutdown token stops every loop and delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.D3.Core;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.WinSvc.Controller;
using Torritix.D3.WinSvc.Controller.BELVEDORPluginControl;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using DownloadStatus = Torritix.Digital.Delivery.Core.D3MessageData.DownloadStatus;
using InstallStatus = Torritix.Digital.Delivery.Core.D3MessageData.InstallStatus;

namespace Torritix.Digital.Delivery.SvcPlugin.DownloadAndInstall
{
    public class DownloadAndInstallMngr : IDownloadAndInstallMngr, IDisposable
    {
        private readonly ILog _log;
        private readonly IAgent _agent;
        private readonly ID3Service _iD3Service;
        private readonly IRegistryHelper _registryHelper;
        private readonly IToastNotificationManager _systrayPopupMngr;
        /// <summary>
        /// Cached token of the source below. Cancelling it, through the module-stopping event or
        /// Dispose, ends both queue loops and throws out of every Task.Delay and
        /// ThrowIfCancellationRequested that uses it.
        /// </summary>
        private readonly CancellationToken _cancellationTokenForShutdown;
        private readonly CancellationTokenSource _cancellationTokenSourceForShutdown = new CancellationTokenSource();
        /// <summary>
        /// Per-entitlement cancellation sources. Having a key here also marks the entitlement as
        /// actively processed: the start, reinstall and resume flows refuse to run a second time
        /// for it, and queue status reporting skips it because the active flow reports its own
        /// status.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _downloadAndInstallCancellationTokens = new ConcurrentDictionary<Guid, CancellationTokenSource>();
        /// <summary>
        /// First-in-first-out install queue with at most one entry per id. It is a plain List, so
        /// every add, removal and snapshot takes a lock on the list itself.
        /// </summary>
        private readonly List<InstallProcessingContext> _installProcessingQueue = new List<InstallProcessingContext>();
        /// <summary>
        /// Pending download requests, at most one context per entitlement id. The download loop
        /// removes a context before processing it. A pause request arriving during processing
        /// therefore creates a fresh Pausing entry, which the running flow detects through
        /// IsDownloadIdInQueuePausing.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DownloadProcessingContext> _downloadProcessingQueue = new ConcurrentDictionary<Guid, DownloadProcessingContext>();
        /// <summary>
        /// Last known overall status of each entitlement started by auto-download. Entries start as
        /// Unknown and are updated only through SynchAutoDownloadStatus. The batch outcome is
        /// decided once none is Unknown, after which the whole dictionary is cleared.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DownloadAndInstallStatus> _autoDownloadProcessingQueue = new ConcurrentDictionary<Guid, DownloadAndInstallStatus>();
        /// <summary>
        /// Created with one slot, so only one RemoveDownloadIdFromQueue call removes an entry at a
        /// time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreDownloadQueue;

        /// <summary>
        /// Request kinds stored in a download context. HandleDownloadActionsAsync acts only on
        /// Install, Reinstall and Resume. Pause entries are kept in the queue with Pausing set, so
        /// the download loop never selects them.
        /// </summary>
        public enum DownloadAction
        {
            None = 0,
            Install = 1,
            Reinstall = 2,
            Pause = 3,
            Resume = 4
        }

        /// <summary>
        /// All dependencies except the log and agent are used without null checks. The two queue
        /// loops start here and keep running until shutdown or until RunQueueManagerThreads is
        /// cleared.
        /// </summary>
        public DownloadAndInstallMngr(ILog log, IAgent agent, ID3Service iD3Service, IToastNotificationManager systrayPopupMngr, IRegistryHelper registryHelper)
        {
            _log = log;
            _agent = agent;
            _iD3Service = iD3Service;
            _registryHelper = registryHelper;
            _systrayPopupMngr = systrayPopupMngr;
            _cancellationTokenForShutdown = _cancellationTokenSourceForShutdown.Token;

            // Module shutdown is routed to the shutdown token, so a stopping module ends the loops
            // even if Dispose is never called.
            _agent?.RegisterForEvent("ModuleStoppingEvent", OnModuleStoppingEvent);

            _semaphoreDownloadQueue = new SemaphoreSlim(1, 1);

            // The flag must be true before the loops start, because each loop checks it before its
            // first iteration.
            RunQueueManagerThreads = true;
            // Neither task is awaited. The constructor returns at once while both loops run on
            // thread-pool threads through Task.Run.
            DownloadQueueManagerThreadAsync();
            InstallQueueManagerThreadAsync();
        }

        /// <summary>
        /// Both loops read this flag at the top of each iteration. Clearing it stops them after
        /// their current item; setting it back to true does not restart a loop that has already
        /// exited.
        /// </summary>
        public bool RunQueueManagerThreads { get; set; }

        /// <summary>
        /// True while any auto-download entry remains. Entries are dropped when cancelled or when
        /// the batch outcome is decided.
        /// </summary>
        public bool IsAutoDownloadInProgress => _autoDownloadProcessingQueue.Any();

        public bool IsDownloadOrIntallInProgress => _downloadProcessingQueue.Any() || _installProcessingQueue.Any();

        /// <summary>
        /// Unregisters itself after cancelling, so the handler runs its effect once per
        /// registration.
        /// </summary>
        private void OnModuleStoppingEvent(object sender, EventManagerArgs args)
        {
            _cancellationTokenSourceForShutdown?.Cancel();
            _agent?.UnregisterForEvent("ModuleStoppingEvent", OnModuleStoppingEvent);
        }

        public event EventHandler<DownloadAndInstallStatusArgs> DownloadAndInstallStatusChangeEvent;
        public event EventHandler<bool> RefreshingEntitlementsStatusChangeEvent;

        /// <summary>
        /// Handlers run synchronously on whichever thread reports the status, which is often a
        /// polling loop's thread pool thread.
        /// </summary>
        public void SendDownloadAndInstallStatusUpdate(DownloadAndInstallStatusArgs args)
        {
            DownloadAndInstallStatusChangeEvent?.Invoke(this, args);
        }

        public void SendRefreshingEntitlementsStatusChangeEvent(bool args)
        {
            RefreshingEntitlementsStatusChangeEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Maps an install stage to a combined status and a fixed percentage that continues the
        /// download scale of 0 to 80. Finalizing gives 80, Pending or Installing give 90, Completed
        /// gives 100, and Error or Canceled give 0. A null progress or an empty id is ignored
        /// without raising any event.
        /// </summary>
        private void ReportInstallStatus(DownloadAndInstallStatusArgs entitlementStatus, InstallProgress installProgress)
        {
            if (installProgress == null || installProgress.Id == Guid.Empty)
            {
                return;
            }

            var preStatus = entitlementStatus.Status;
            var preProgressPercentage = entitlementStatus.ProgressPercentage;
            // Install statuses not listed in the switch, such as Unknown, keep this default of
            // Installing and leave the previous percentage unchanged.
            DownloadAndInstallStatus downloadAndInstallStatus = DownloadAndInstallStatus.Installing;
            switch (installProgress.Status)
            {
                case InstallStatus.Finalizing:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Finalizing;
                    entitlementStatus.ProgressPercentage = 80;
                    break;
                case InstallStatus.Pending:
                case InstallStatus.Installing:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Installing;
                    entitlementStatus.ProgressPercentage = 90;
                    break;
                case InstallStatus.Error:
                case InstallStatus.Canceled:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Error;
                    entitlementStatus.ProgressPercentage = 0;
                    break;
                case InstallStatus.Completed:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Installed;
                    entitlementStatus.ProgressPercentage = 100;
                    break;
            }

            entitlementStatus.Status = downloadAndInstallStatus;
            // Keeps the auto-download batch tracking in step with what the UI is shown. Non-auto
            // entitlements are unaffected.
            SynchAutoDownloadStatus(entitlementStatus.Id, downloadAndInstallStatus);

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ReportInstallStatus)} - Id:{entitlementStatus.Id}, preProgress:{preProgressPercentage} -> {Math.Floor(preProgressPercentage)}, New ProgressPercentage:{entitlementStatus.ProgressPercentage} -> {Math.Floor(entitlementStatus.ProgressPercentage)}" + $", preStatus: {preStatus}, newStatus: {downloadAndInstallStatus}");
            SendDownloadAndInstallStatusUpdate(new DownloadAndInstallStatusArgs() { Id = entitlementStatus.Id, IsAutoDownloadInProgress = IsAutoDownloadInProgress, Status = downloadAndInstallStatus, ProgressPercentage = entitlementStatus.ProgressPercentage });
        }

        private void SynchAutoDownloadStatus(Guid id, DownloadAndInstallStatus status)
        {
            if (_autoDownloadProcessingQueue.ContainsKey(id))
            {
                _autoDownloadProcessingQueue[id] = status;
            }
        }

        /// <summary>
        /// Fetches entitlements from the service and overlays local pause state the service may not
        /// know yet. An entitlement queued with a pause request shows as Pausing while its context
        /// is marked Processing, or as Paused once the download loop has marked it Paused. Statuses
        /// the service already reports as Pausing, Paused or Finalizing are left unchanged.
        /// </summary>
        public async Task<List<EntitlementInfo>> GetEntitlementsAsync(WhichEntitlements whatToShow)
        {
            var entitlements = await _iD3Service.GetEntitlementsAsync(whatToShow);
            foreach (var entitlement in entitlements)
            {
                if (entitlement.Status != EntitlementStatus.Pausing && entitlement.Status != EntitlementStatus.Paused && entitlement.Status != EntitlementStatus.Finalizing && _downloadProcessingQueue.ContainsKey(entitlement.Id))
                {
                    var qEntitlement = _downloadProcessingQueue[entitlement.Id];
                    if (qEntitlement.Pausing)
                    {
                        if (qEntitlement.Processing)
                        {
                            entitlement.Status = EntitlementStatus.Pausing;
                        }
                        else if (qEntitlement.Paused)
                        {
                            entitlement.Status = EntitlementStatus.Paused;
                        }
                    }
                }
            }

            return entitlements;
        }

        /// <summary>
        /// Converts service download progress into a combined status and percentage, and stores
        /// both on the caller's continuity args so that the next call can compare against them.
        /// Download progress is scaled to 80 percent of the bar, leaving the rest for install
        /// stages. For example, a progress of 50 becomes 40.
        /// </summary>
        private void ReportDownloadStatus(DownloadAndInstallStatusArgs entitlementStatus, DownloadProgress downloadProgress)
        {
            if (downloadProgress == null || downloadProgress.Id == Guid.Empty)
            {
                return;
            }

            var preStatus = entitlementStatus.Status;
            var preProgressPercentage = entitlementStatus.ProgressPercentage;
            var downloadProgressPercentage = downloadProgress.Progress;
            var downloadRetries = downloadProgress.Retries;
            var downloadProgressPercentageCalc = entitlementStatus.ProgressPercentage;
            DownloadAndInstallStatus downloadAndInstallStatus = DownloadAndInstallStatus.Unknown;
            switch (downloadProgress.Status)
            {
                case DownloadStatus.Completed:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Downloaded;
                    break;
                case DownloadStatus.NotFound:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Error;
                    // NotFound is reported as an error with a retry count of 1, whatever the
                    // service reported.
                    downloadRetries = 1;
                    break;
                case DownloadStatus.Error:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Error;
                    break;
                case DownloadStatus.Pending:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Downloading; 
                    break;
                case DownloadStatus.InProgress:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Downloading;
                    break;
                case DownloadStatus.Pausing:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Pausing;
                    break;
                case DownloadStatus.Paused:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Paused;
                    break;
                // A download in the middle of cancelling is reported as Canceled, so the UI reacts
                // before the service finishes.
                case DownloadStatus.Canceling:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Canceled;
                    break;
                case DownloadStatus.Unknown:
                case DownloadStatus.Canceled:
                    downloadAndInstallStatus = DownloadAndInstallStatus.Unknown;
                    break;
            }

            entitlementStatus.Status = downloadAndInstallStatus;
            entitlementStatus.ProgressPercentage = downloadProgressPercentage;
            entitlementStatus.DownloadRetries = downloadRetries;
            // A progress of zero or less keeps the percentage from before this call, because the
            // value computed here started as that earlier percentage. For example, an entitlement
            // at 40 that reports Paused with progress 0 stays at 40 instead of dropping to 0.
            if (downloadProgressPercentage > 0)
            {
                downloadProgressPercentageCalc = downloadProgressPercentage * 0.80;
            }
            entitlementStatus.ProgressPercentage = downloadProgressPercentageCalc;
            SynchAutoDownloadStatus(entitlementStatus.Id, downloadAndInstallStatus);

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ReportDownloadStatus)} - Id: {entitlementStatus.Id}, preProgress:{preProgressPercentage} -> {Math.Floor(preProgressPercentage)}, New ProgressPercentage:{entitlementStatus.ProgressPercentage} -> {Math.Floor(entitlementStatus.ProgressPercentage)}" + $", preStatus: {preStatus}, newStatus: {downloadAndInstallStatus}");
            // An Unknown status following an Unknown status carries no news, so no event is
            // raised. The args are still updated above.
            if(preStatus == DownloadAndInstallStatus.Unknown && downloadAndInstallStatus == DownloadAndInstallStatus.Unknown)
            {
                return;
            }

            SendDownloadAndInstallStatusUpdate(new DownloadAndInstallStatusArgs() { Id = entitlementStatus.Id, IsAutoDownloadInProgress = IsAutoDownloadInProgress, Status = entitlementStatus.Status, ProgressPercentage = entitlementStatus.ProgressPercentage, DownloadRetries = entitlementStatus.DownloadRetries });
        }

        /// <summary>
        /// Used for queued entries that no active flow is following. An Unknown service status is
        /// shown as a Pending download at 0 percent. Pausing, Canceling, NotFound and any other
        /// status fall through to the default case and raise no event.
        /// </summary>
        private void ReportDownloadStatus(KeyValuePair<Guid, DownloadProcessingContext> downloadQueueItem, DownloadProgress downloadProgress)
        {
            var entitlementStatus = downloadQueueItem.Value.downloadAndInstallStatusArgs;
            switch (downloadProgress.Status)
            {
                case DownloadStatus.Unknown:
                    ReportDownloadStatus(entitlementStatus, new DownloadProgress(downloadProgress.Id, 0, 0, DownloadStatus.Pending, string.Empty));
                    break;
                case DownloadStatus.Pending:
                case DownloadStatus.InProgress:
                case DownloadStatus.Paused:
                case DownloadStatus.Completed:
                case DownloadStatus.Error:
                case DownloadStatus.Canceled:
                    ReportDownloadStatus(entitlementStatus, downloadProgress);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only queues the request. The download loop later runs StartDownloadAsync for it, so the
        /// returned task completes before any download begins.
        /// </summary>
        public Task AddEntitlementIdToDownloadRequestQueueAsync(Guid id)
        {
            AddEntitlementIdToDownloadQueue(id, DownloadAction.Install);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues a Reinstall action, which the download loop routes to
        /// StartReinstallDownloadAsync.
        /// </summary>
        public Task AddReinstallToRequestQueueAsync(Guid id)
        {
            AddEntitlementIdToDownloadQueue(id, DownloadAction.Reinstall);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A request already queued, for example one parked by a pause, is reused. Its action is
        /// turned into Install and its pause flags are cleared so that the download loop will
        /// select it again. Otherwise a new Resume request is queued, which runs
        /// ResumeDownloadOrInstallAsync.
        /// </summary>
        public Task ResumeDownloadAndInstallInRequestQueueAsync(Guid id)
        {
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadAndInstallInRequestQueueAsync)} - Entitlement ID:{id} Enter.");

            try
            {
                if (_downloadProcessingQueue != null && _downloadProcessingQueue.Count > 0)
                {
                    try
                    {
                        if (_downloadProcessingQueue.ContainsKey(id))
                        {
                            DownloadProcessingContext downloadProcessingContext = _downloadProcessingQueue[id];
                            // Install rather than Resume is used here, so the entry goes through
                            // the full StartDownloadAsync flow. That flow resets a stale service
                            // status to pending and then starts the download.
                            downloadProcessingContext.Action = DownloadAction.Install;
                            downloadProcessingContext.Pausing = false;
                            downloadProcessingContext.Paused = false;
                            downloadProcessingContext.Processing = false;
                        }
                        else
                        {
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadAndInstallInRequestQueueAsync)} - Did not find Entitlement ID:{id} in download processing queue. Adding new Resume request into processing queue.");
                            AddEntitlementIdToDownloadQueue(id, DownloadAction.Resume);
                        }
                    }
                    catch { }
                }
                else
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadAndInstallInRequestQueueAsync)} - Did not find Entitlement ID:{id} in download processing queue. Adding new Resume request into processing queue.");
                    AddEntitlementIdToDownloadQueue(id, DownloadAction.Resume);
                }

                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadAndInstallInRequestQueueAsync)} - Entitlement ID:{id} Exit.");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadAndInstallInRequestQueueAsync)} - Exception: {ex}");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A queued entry is only flagged as Pausing. The download loop skips flagged entries, and
        /// an active flow sees the flag on its next poll and asks the service to pause.
        /// </summary>
        public Task PauseDownloadAndInstallInRequestQueueAsync(Guid id)
        {
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(PauseDownloadAndInstallInRequestQueueAsync)} - Entitlement ID:{id} Enter.");
            DownloadProcessingContext pausingContext = null;
            try
            {
                if (_downloadProcessingQueue.ContainsKey(id))
                {
                    pausingContext = _downloadProcessingQueue[id];
                    if (!pausingContext.Pausing)
                    {
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(PauseDownloadAndInstallInRequestQueueAsync)} - Found Entitlement ID:{id} in download processing queue. Setting Pausing to true.");
                        pausingContext.Pausing = true;
                    }
                    else
                    {
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(PauseDownloadAndInstallInRequestQueueAsync)} - Found Entitlement ID:{id} Already marked as Pausing.");
                    }
                }
                else
                {
                    // With no queue entry, for example while the entitlement's download is running
                    // after its context was removed, a new Pausing entry is created. The running
                    // flow detects this entry.
                    AddEntitlementIdToDownloadQueue(id, DownloadAction.Pause);
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(PauseDownloadAndInstallInRequestQueueAsync)} - Exception.");
            }

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(PauseDownloadAndInstallInRequestQueueAsync)} - Entitlement ID:{id} Exit.");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any earlier source for the id is replaced, so later cancels reach only the newest flow.
        /// The source's presence in the dictionary is the in-flight marker; the owning flow removes
        /// it in its finally block.
        /// </summary>
        private CancellationToken SetupCancellationTokenForEntitlementTask(Guid id)
        {
            if (_downloadAndInstallCancellationTokens.ContainsKey(id))
            {
                _downloadAndInstallCancellationTokens.TryRemove(id, out _);
            }

            _downloadAndInstallCancellationTokens.TryAdd(id, new CancellationTokenSource());

            return _downloadAndInstallCancellationTokens[id].Token;
        }

        /// <summary>
        /// Unregisters the stopping event in addition to cancelling the token, because the event
        /// handler may never have run.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _cancellationTokenSourceForShutdown?.Cancel();
                _agent?.UnregisterForEvent("ModuleStoppingEvent", OnModuleStoppingEvent);
                _cancellationTokenSourceForShutdown?.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(Dispose)} - Exception.");
            }
        }

        /// <summary>
        /// Duplicates are ignored, so an entitlement reaching Completed through two flows is
        /// installed once per queue pass.
        /// </summary>
        private void AddEntitlementIdToInstallManagerQueue(Guid id)
        {
            lock (_installProcessingQueue)
            {
                if (!_installProcessingQueue.Any(x => x.Id == id))
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(AddEntitlementIdToDownloadQueue)} Adding Entitlement ID:{id} to Install Queue.");
                    _installProcessingQueue.Add(new InstallProcessingContext() { Id = id, downloadAndInstallStatusArgs = new DownloadAndInstallStatusArgs() { Id = id } });
                }
                else
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(AddEntitlementIdToDownloadQueue)} Already in Install Queue. Not adding Entitlement ID:{id} to Install Queue.");
                }
            }
        }

        /// <summary>
        /// One context per id. A later request overwrites the action of an existing entry instead
        /// of adding a second one. A Pause action sets Pausing, and any other action clears it. For
        /// example, Pause followed by Install leaves one entry with Action Install and Pausing
        /// false, which the loop can select.
        /// </summary>
        private void AddEntitlementIdToDownloadQueue(Guid id, DownloadAction action)
        {
            if (!_downloadProcessingQueue.ContainsKey(id))
            {
                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(AddEntitlementIdToDownloadQueue)} Adding Entitlement ID:{id} to Download Queue.");
                if (action == DownloadAction.Pause)
                {
                    _downloadProcessingQueue.TryAdd(id, new DownloadProcessingContext() { Id = id, Action = action, Pausing = true, downloadAndInstallStatusArgs = new DownloadAndInstallStatusArgs() { Id = id } });
                }
                else
                {
                    _downloadProcessingQueue.TryAdd(id, new DownloadProcessingContext() { Id = id, Action = action, Pausing = false, downloadAndInstallStatusArgs = new DownloadAndInstallStatusArgs() { Id = id } });
                }
            }
            else
            {
                if (action == DownloadAction.Pause)
                {
                    _downloadProcessingQueue[id].Pausing = true;
                    _downloadProcessingQueue[id].Action = DownloadAction.Pause;
                }
                else
                {
                    _downloadProcessingQueue[id].Pausing = false;
                    _downloadProcessingQueue[id].Action = action;
                }

                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(AddEntitlementIdToDownloadQueue)} Already in Download Queue. Not adding Entitlement ID:{id} to Download Queue.");
            }
        }

        /// <summary>
        /// Mutable state shared between the request methods and the download loop. Pausing means a
        /// pause was requested; Paused is set when the loop passes over a pausing entry; Processing
        /// is set when the loop picks the entry up.
        /// </summary>
        private class DownloadProcessingContext
        {
            public Guid Id { get; set; }
            public bool Pausing { get; set; }
            public bool Paused { get; set; }
            public bool Processing { get; set; }
            public DownloadAction Action { get; set; }
            public DownloadAndInstallStatusArgs downloadAndInstallStatusArgs { get; set; }
        }

        private class InstallProcessingContext
        {
            public Guid Id { get; set; }
            public DownloadAndInstallStatusArgs downloadAndInstallStatusArgs { get; set; }
        }

        /// <summary>
        /// Processes one download request at a time. Each selected entry is awaited to completion,
        /// through install queueing or a terminal download status, before the next entry is chosen.
        /// With an empty queue it sleeps for 500 ms. A cancelled shutdown token or any unhandled
        /// exception ends the loop, which is not restarted.
        /// </summary>
        public async Task DownloadQueueManagerThreadAsync()
        {
            await Task.Run(async () =>
            {
                try
                {
                    while (!_cancellationTokenForShutdown.IsCancellationRequested && RunQueueManagerThreads)
                    {
                        if (_downloadProcessingQueue.IsEmpty)
                        {
                            await Task.Delay(500, _cancellationTokenForShutdown);
                            continue;
                        }

                        DownloadProcessingContext entitlementToDownload = null;

                        // Chooses the next entry that is not pausing and removes it from the
                        // queue. The local is passed in as null and comes back null when every
                        // entry is pausing.
                        entitlementToDownload = ReportPausingStatus(entitlementToDownload);

                        if (entitlementToDownload != null)
                        {
                            _log?.Info($"{nameof(DownloadQueueManagerThreadAsync)} - Got context for Entitlement ID:{entitlementToDownload.Id}.");
                            entitlementToDownload.Processing = true;
                            await HandleDownloadActionsAsync(entitlementToDownload);
                            // While the flow ran, a pause request could have added a new Pausing
                            // entry for the same id. That entry is removed here so it does not
                            // stay parked forever.
                            CleanupDownloadProcessingQueue(entitlementToDownload);
                        }
                        entitlementToDownload = null;
                    }
                }
                catch (OperationCanceledException)
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(DownloadQueueManagerThreadAsync)} - Task Canceled.");
                }
                catch (Exception)
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(DownloadQueueManagerThreadAsync)} - Exception.");
                }
            }, _cancellationTokenForShutdown);
        }

        /// <summary>
        /// Removes only a Pausing entry. A non-pausing entry added during processing, such as a
        /// resume, stays queued for the next pass.
        /// </summary>
        private void CleanupDownloadProcessingQueue(DownloadProcessingContext entitlementToDownload)
        {
            try
            {
                if (_downloadProcessingQueue.ContainsKey(entitlementToDownload.Id))
                {
                    var qDownload = _downloadProcessingQueue[entitlementToDownload.Id];
                    if (qDownload != null && qDownload.Pausing)
                    {
                        qDownload = RemoveDownloadIdFromQueue(entitlementToDownload.Id);
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadOrInstallAsync)} - Removed EntitlementID: {qDownload.Id} from Download Queue.");
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(CleanupDownloadProcessingQueue)} - Exception.");
            }
        }

        /// <summary>
        /// Pause and None actions have no case, so such an entry is removed by selection and
        /// nothing else happens.
        /// </summary>
        private async Task HandleDownloadActionsAsync(DownloadProcessingContext entitlementToDownload)
        {
            switch (entitlementToDownload.Action)
            {
                case DownloadAction.Install:
                    _log?.Info($"{nameof(DownloadQueueManagerThreadAsync)} - Calling {nameof(StartDownloadAsync)} for Entitlement ID:{entitlementToDownload.Id}.");
                    await StartDownloadAsync(entitlementToDownload.Id);
                    break;
                case DownloadAction.Reinstall:
                    _log?.Info($"{nameof(DownloadQueueManagerThreadAsync)} - Calling {nameof(StartReinstallDownloadAsync)} for Entitlement ID:{entitlementToDownload.Id}.");
                    await StartReinstallDownloadAsync(entitlementToDownload.Id);
                    break;
                case DownloadAction.Resume:
                    _log?.Info($"{nameof(DownloadQueueManagerThreadAsync)} - Calling {nameof(ResumeDownloadOrInstallAsync)} for Entitlement ID:{entitlementToDownload.Id}.");
                    await ResumeDownloadOrInstallAsync(entitlementToDownload.Id);
                    break;
            }
        }

        /// <summary>
        /// Walks the queue in the dictionary's enumeration order, which has no defined sequence. It
        /// returns the first entry without a pause request and removes it from the queue. Pausing
        /// entries passed over on the way are marked Paused, which makes the status overlays report
        /// Paused instead of Pausing.
        /// </summary>
        private DownloadProcessingContext ReportPausingStatus(DownloadProcessingContext entitlementToDownload)
        {
            try
            {
                if (_downloadProcessingQueue.Count != 0)
                {
                    foreach (DownloadProcessingContext downloadIterator in _downloadProcessingQueue.Select(x => x.Value).Where(y => y != null))
                    {
                        if (!downloadIterator.Pausing)
                        {
                            entitlementToDownload = downloadIterator;
                            RemoveDownloadIdFromQueue(entitlementToDownload.Id);
                            break;
                        }
                        if (downloadIterator.Pausing && !downloadIterator.Paused)
                        {
                            downloadIterator.Paused = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(ReportPausingStatus)} - Exception.");
            }

            return entitlementToDownload;
        }

        /// <summary>
        /// Reports the service's Paused status when the service already has it. Otherwise it builds
        /// a Paused or Pausing status from the local flag. The synthetic status has progress 0, so
        /// ReportDownloadStatus keeps the earlier percentage.
        /// </summary>
        private void ReportPausingStatus(KeyValuePair<Guid, DownloadProcessingContext> downloadQueueItem, DownloadProgress downloadProgress)
        {
            var entitlementStatus = downloadQueueItem.Value.downloadAndInstallStatusArgs;

            if (downloadProgress != null && downloadProgress.Status == DownloadStatus.Paused)
            {
                ReportDownloadStatus(entitlementStatus, downloadProgress);
                return;
            }

            if (downloadQueueItem.Value.Paused)
            {
                ReportDownloadStatus(entitlementStatus, new DownloadProgress(downloadQueueItem.Key, 0, 0, DownloadStatus.Paused, string.Empty));
            }
            else
            {
                ReportDownloadStatus(entitlementStatus, new DownloadProgress(downloadQueueItem.Key, 0, 0, DownloadStatus.Pausing, string.Empty));
            }
        }

        /// <summary>
        /// Refreshes the UI for queued entitlements that no active flow is following. Entries with
        /// an in-flight cancellation source and the caller's own id are skipped. After the download
        /// queue, waiting install entries are reported too. Exceptions are logged and swallowed.
        /// </summary>
        public async Task ReportQueueStatusAsync(Guid ignoreEntitlement)
        {
            try
            {
                foreach (KeyValuePair<Guid, DownloadProcessingContext> downloadQueueItem in _downloadProcessingQueue)
                {
                    // Each polling step of an active flow passes its own id here. That id and any
                    // other in-flight ids are left out, so no entitlement gets two competing
                    // status streams.
                    if (ignoreEntitlement != downloadQueueItem.Key && !_downloadAndInstallCancellationTokens.ContainsKey(downloadQueueItem.Value.Id))
                    {
                        var downloadProgress = await _iD3Service.GetDownloadProgressAsync(downloadQueueItem.Value.Id);

                        if (downloadQueueItem.Value.Pausing)
                        {
                            ReportPausingStatus(downloadQueueItem, downloadProgress);
                        }
                        else if (downloadProgress != null)
                        {
                            ReportDownloadStatus(downloadQueueItem, downloadProgress);
                        }
                    }
                }

                ReportNonActiveInstallStatus(ignoreEntitlement);
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(ReportQueueStatusAsync)} - Exception.");
            }
        }

        /// <summary>
        /// The list is copied under the lock and then reported outside it, so status events are
        /// never raised while the install queue is locked.
        /// </summary>
        private void ReportNonActiveInstallStatus(Guid ignoreEntitlement)
        {
            List<InstallProcessingContext> installSnapshot;
            lock (_installProcessingQueue)
            {
                installSnapshot = _installProcessingQueue.ToList();
            }
            foreach (var installerQueueItem in installSnapshot.Where(installerQueueItem => ignoreEntitlement != installerQueueItem.Id && !_downloadAndInstallCancellationTokens.ContainsKey(installerQueueItem.Id)))
            {
                // Pending maps to Installing at 90 percent in ReportInstallStatus. Waiting
                // installs therefore show as installing.
                ReportInstallStatus(installerQueueItem.downloadAndInstallStatusArgs, new InstallProgress() { Id = installerQueueItem.Id, Progress = 80, Status = InstallStatus.Pending });
            }
        }

        /// <summary>
        /// Installs one entitlement at a time in queue order: start the install, poll until it
        /// leaves the active states, then keep reporting so the final state reaches the UI. A
        /// failure of one install is logged and the loop moves on. Cancellation ends the loop.
        /// </summary>
        public async Task InstallQueueManagerThreadAsync()
        {
            await Task.Run(async () =>
            {
                try
                {
                    while (!_cancellationTokenForShutdown.IsCancellationRequested && RunQueueManagerThreads)
                    {

                        if (_installProcessingQueue.Count == 0)
                        {
                            await Task.Delay(500, _cancellationTokenForShutdown);
                            continue;
                        }

                        // Taking the head under the lock means items enqueued meanwhile by
                        // download flows wait for the next pass.
                        var nextToBeInstalled = GetNextEntitlementToInstall();
                        var entitlementToInstall = nextToBeInstalled.Id;
                        try
                        {
                            await StartInstallAsync(entitlementToInstall);

                            DownloadAndInstallStatusArgs continuityStatusArgs = new DownloadAndInstallStatusArgs() { Id = entitlementToInstall };
                            // A fresh args object starts from status Unknown and 0 percent, so the
                            // first install report always raises an event.
                            await WaitForInstallToFinishAsync(entitlementToInstall, continuityStatusArgs);
                            await EnsureFinalStatusIsReportedToUIAsync(entitlementToInstall, continuityStatusArgs);
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                            _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(InstallQueueManagerThreadAsync)} - Install failed for Entitlement ID:{entitlementToInstall}.");
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(InstallQueueManagerThreadAsync)} - Task Canceled.");
                }
                catch (Exception)
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(InstallQueueManagerThreadAsync)} - Exception.");
                }
            }, _cancellationTokenForShutdown);
        }

        /// <summary>
        /// Polls install progress four times, because the post-increment test passes for 0, 1 and 2
        /// and fails at 3, with 500 ms before each poll. For an auto-download entitlement, each
        /// pass sends Installed or InstallFailed to the service and checks whether the whole batch
        /// is settled. It then asks the plugin notification dependency, if registered, to refresh.
        /// </summary>
        private async Task EnsureFinalStatusIsReportedToUIAsync(Guid entitlementToInstall, DownloadAndInstallStatusArgs continuityStatusArgs)
        {
            int count = 0;

            InstallProgress installStatus = new InstallProgress() { Id = entitlementToInstall, Status = InstallStatus.Completed };

            // Repeating the report lets a status that settles just after the install ends still
            // reach the UI and the auto-download tracking.
            do
            {
                try
                {
                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    await Task.Delay(500, _cancellationTokenForShutdown);

                    installStatus = await _iD3Service.GetInstallProgressAsync(entitlementToInstall);

                    ReportInstallStatus(continuityStatusArgs, installStatus);
                    await ReportQueueStatusAsync(entitlementToInstall);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(EnsureFinalStatusIsReportedToUIAsync)} - Install Status for Entitlement ID:{entitlementToInstall} - State:{installStatus.Status}");

                    if (_autoDownloadProcessingQueue.ContainsKey(entitlementToInstall))
                    {
                        // Any final install state other than Completed, including Error, Canceled
                        // or Finalizing, is recorded as InstallFailed.
                        await _iD3Service.UpdateClientApplicationStatusAsync(entitlementToInstall,
                        default(ClientApplicationStatus?), installStatus.Status == InstallStatus.Completed ?
                        Torritix.D3.Core.ClientApplicationAutoDownloadStatus.Installed : Torritix.D3.Core.ClientApplicationAutoDownloadStatus.InstallFailed);

                        var currentStatus = EntitlementHelper.GetAutoDownloadStatusFromRegistry("SOFTWARE\\Torritix\\Torritix Digital Delivery", RegistrySettings.D3AutoDownloadStatus);
                        // The overall auto-download outcome is decided only when all of the
                        // following hold: both work queues are empty, every auto entry has
                        // received at least one status, no auto entry has a download task still
                        // running, and the registry does not already hold Finished or Error. This
                        // prevents a second notification for the same batch.
                        if (!_installProcessingQueue.Any() && !_downloadProcessingQueue.Any() && !_autoDownloadProcessingQueue.Any(x => x.Value == DownloadAndInstallStatus.Unknown) && !_autoDownloadProcessingQueue.Any(x => _downloadAndInstallCancellationTokens.ContainsKey(x.Key)) && currentStatus != ApplicationConstants.AutoDownloadStatus.Finished && currentStatus != ApplicationConstants.AutoDownloadStatus.Error)
                        {
                            // All is tested before Any, so a batch that is fully installed gives
                            // Finished. A batch with at least one Error gives Error. Any other
                            // mix, such as one Canceled entry, writes nothing and sends no
                            // notification, but the tracking is still cleared below.
                            var isAllInstalled = _autoDownloadProcessingQueue.All(x => x.Value == DownloadAndInstallStatus.Installed);
                            var anyError = _autoDownloadProcessingQueue.Any(x => x.Value == DownloadAndInstallStatus.Error);

                            if (isAllInstalled)
                            {
                                EntitlementHelper.SetAutoDownloadStatusInRegistry("SOFTWARE\\Torritix\\Torritix Digital Delivery", RegistrySettings.D3AutoDownloadStatus, ApplicationConstants.AutoDownloadStatus.Finished);
                                await _systrayPopupMngr.PopEntitlementNotificationAsync(ApplicationConstants.NotificationType.AutoDownloadEntitlementsFinished);
                            }
                            else if(anyError)
                            {
                                EntitlementHelper.SetAutoDownloadStatusInRegistry("SOFTWARE\\Torritix\\Torritix Digital Delivery", RegistrySettings.D3AutoDownloadStatus, ApplicationConstants.AutoDownloadStatus.Error);
                                await _systrayPopupMngr.PopEntitlementNotificationAsync(ApplicationConstants.NotificationType.AutoDownloadEntitlementsError);
                            }

                            // Clearing ends the batch, so later passes fail the ContainsKey test
                            // above and cannot decide the outcome again.
                            _autoDownloadProcessingQueue.Clear();
                            _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(EnsureFinalStatusIsReportedToUIAsync)} - Cleared auto download processing queue.");
                        }
                    }
                    else
                    {
                        _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(EnsureFinalStatusIsReportedToUIAsync)} - Skipping non-auto-download entitlement ID:{entitlementToInstall}");
                    }
                }
                catch (OperationCanceledException ex)
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(EnsureFinalStatusIsReportedToUIAsync)} - Task Canceled: Entitlement ID: {entitlementToInstall}, {ex.Message}.");
                    throw;
                }
            } while (count++ < 3);

            // Notify BELVEDOR to refresh.
            var regNotification = DependencyInjector.GetDependency<INGAPluginNotification>();
            regNotification?.BELVEDORPluginRegistryNotification();
        }

        /// <summary>
        /// Polls every 500 ms while the install status is Unknown, Pending or Installing. It
        /// returns on Finalizing, Completed, Error, Canceled or any other status. A cancelled
        /// shutdown token throws OperationCanceledException, which the install loop's outer handler
        /// catches.
        /// </summary>
        private async Task WaitForInstallToFinishAsync(Guid entitlementToInstall, DownloadAndInstallStatusArgs continuityStatusArgs)
        {
            InstallProgress installStatus = new InstallProgress() { Id = entitlementToInstall, Status = InstallStatus.Unknown };

            do
            {
                _cancellationTokenForShutdown.ThrowIfCancellationRequested();

                try
                {
                    installStatus = await _iD3Service.GetInstallProgressAsync(entitlementToInstall);
                    ReportInstallStatus(continuityStatusArgs, installStatus);
                    await ReportQueueStatusAsync(entitlementToInstall);
                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForInstallToFinishAsync)} - Waiting for Install to start for Entitlement ID:{entitlementToInstall}, Progress:{installStatus.Progress}, State:{installStatus.Status}");
                }
                catch (OperationCanceledException ex)
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForInstallToFinishAsync)} GetInstallProgressAsync Task Canceled: " + ex.Message + ".");
                    throw;
                }

                await Task.Delay(500, _cancellationTokenForShutdown);
            } while (installStatus.Status == InstallStatus.Unknown || installStatus.Status == InstallStatus.Pending || installStatus.Status == InstallStatus.Installing);

            _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForInstallToFinishAsync)} - Finished install process for Entitlement ID:{entitlementToInstall}, Download Status: {installStatus.Status}, Install Status: {installStatus.Status}.");
        }

        /// <summary>
        /// The short delay runs before the status is reset to pending.
        /// </summary>
        private async Task StartInstallAsync(Guid entitlementToInstall)
        {
            try
            {
                await Task.Delay(500, _cancellationTokenForShutdown);
                _log?.Info($"{nameof(StartInstallAsync)} - Starting install for Entitlement ID:{entitlementToInstall}.");

                await _iD3Service.ResetInstallStatusToPendingAsync(entitlementToInstall);
                // The returned task is not awaited. The install's result is read afterwards by
                // polling GetInstallProgressAsync in WaitForInstallToFinishAsync.
                _iD3Service.StartInstallAsync(entitlementToInstall);
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(StartInstallAsync)} - Error starting the install.");
                throw;
            }
        }

        /// <summary>
        /// Precondition: the queue is not empty. The caller checks Count before calling, and an
        /// empty list would throw an out-of-range error at index 0.
        /// </summary>
        private InstallProcessingContext GetNextEntitlementToInstall()
        {
            InstallProcessingContext nextToBeInstalled;
            lock (_installProcessingQueue)
            {
                nextToBeInstalled = _installProcessingQueue[0];

                if (_installProcessingQueue.Remove(nextToBeInstalled))
                {
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(InstallQueueManagerThreadAsync)} - Removed EntitlementID: {nextToBeInstalled} from Install Queue.");
                }
            }

            return nextToBeInstalled;
        }

        /// <summary>
        /// True only when the download queue holds an entry for the id that has a pause request. An
        /// active download is not itself in the queue, so this detects pause requests made after it
        /// started.
        /// </summary>
        private bool IsDownloadIdInQueuePausing(Guid id)
        {
            DownloadProcessingContext downloadProcessingContext = null;
            try
            {
                downloadProcessingContext = _downloadProcessingQueue.ContainsKey(id) ? _downloadProcessingQueue[id] : null;
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(IsDownloadIdInQueuePausing)} - id: {id}, Exception: {ex}");
            }

            if (downloadProcessingContext != null && downloadProcessingContext.Pausing)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when a download is cancelled, so the cancelled entitlement no longer blocks or
        /// counts toward the batch outcome.
        /// </summary>
        private void RemoveEntitlementFromAutoDownloadQueue(Guid entitlementId)
        {
            if (_autoDownloadProcessingQueue.ContainsKey(entitlementId))
            {
                _autoDownloadProcessingQueue.TryRemove(entitlementId, out _);
                _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(RemoveEntitlementFromAutoDownloadQueue)} - Removed Entitlement ID: {entitlementId} from _autoDownloadProcessingQueue.");
            }
            else
            {
                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(RemoveEntitlementFromAutoDownloadQueue)} - Entitlement ID: {entitlementId} not found in _autoDownloadProcessingQueue.");
            }
        }

        /// <summary>
        /// Returns the removed context, or null when the id was absent. CancelDownloadAsync uses
        /// that null to tell a request still waiting in the queue from one already being processed.
        /// Wait blocks the calling thread rather than awaiting.
        /// </summary>
        private DownloadProcessingContext RemoveDownloadIdFromQueue(Guid id)
        {
            _log.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(RemoveDownloadIdFromQueue)} - {id} begins and waits for the semaphore.");
            var retRemove = false;
            DownloadProcessingContext removedDownloadProcessingContext = null;
            _semaphoreDownloadQueue.Wait();

            try
            {
                retRemove = _downloadProcessingQueue.TryRemove(id, out removedDownloadProcessingContext);
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(RemoveDownloadIdFromQueue)} - id: {id}, Exception: {ex}");
            }
            finally
            {
                _semaphoreDownloadQueue.Release();
            }

            _log.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(RemoveDownloadIdFromQueue)} - {id} release for the semaphore, ret: {retRemove}.");
            return removedDownloadProcessingContext;
        }

        /// <summary>
        /// Full download flow for one entitlement. It reports the starting status, resets a stale
        /// service status to pending, starts the download and polls until it ends. On Completed it
        /// queues the install. The in-flight marker is removed in finally on every exit path,
        /// including cancellation.
        /// </summary>
        public async Task StartDownloadAsync(Guid id)
        {
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Entitlement ID:{id} Enter.");
            await Task.Run(async () =>
            {
                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Task Enter for Entitlement ID:{id}.");

                // Return here leaves the existing marker in place, because it belongs to the flow
                // already running.
                if (_downloadAndInstallCancellationTokens.ContainsKey(id))
                {
                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Already processing a request for Entitlement ID:{id}.");
                    return;
                }

                try
                {
                    DownloadAndInstallStatusArgs continuityStatusArgs = new DownloadAndInstallStatusArgs() { Id = id };

                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    // The new token lets CancelDownloadAsync signal this flow. The polling loops
                    // read IsCancellationRequested, and the explicit checks here throw.
                    var cancellationToken = SetupCancellationTokenForEntitlementTask(id);
                    DownloadProgress downloadProgress = new DownloadProgress() { Status = DownloadStatus.Pending };

                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    cancellationToken.ThrowIfCancellationRequested();

                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                    // A pause requested before the download started is reported as Pausing instead
                    // of the service's status.
                    DetectAndReportInitialDownloadStatusWithPausingDetection(id, continuityStatusArgs, downloadProgress);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Download Status for Entitlement ID:{id}, Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    cancellationToken.ThrowIfCancellationRequested();

                    // Any status other than Pending or Unknown, for example Error from an earlier
                    // attempt, is reset in the service. The progress is then read again after the
                    // delay instead of reusing the old value.
                    await EnsureStatusesAreSetForStartingDownloadAsync(id, downloadProgress);
                    await Task.Delay(500, _cancellationTokenForShutdown);
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                    // If a pause request is waiting, the status is turned into Pausing.
                    // StartDownloadAndWaitForFinishAsync then does not start the download, because
                    // it starts only from Pending or Unknown.
                    if  (IsDownloadIdInQueuePausing(id))
                    {
                        downloadProgress.Status = DownloadStatus.Pausing;
                    }

                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    ReportQueueStatusAsync(id);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Download Status for Entitlement ID:{id}, Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    cancellationToken.ThrowIfCancellationRequested();

                    // Returns at once without starting anything if the status is not Pending or
                    // Unknown.
                    await StartDownloadAndWaitForFinishAsync(id, continuityStatusArgs, downloadProgress, cancellationToken);

                    int count = 0;
                    // Three quick polls, 10 ms apart, before the status is read as final. Only the
                    // third poll's status decides whether the install is queued.
                    do
                    {
                        await Task.Delay(10, _cancellationTokenForShutdown);
                        downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                        ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                        count++;
                    } while (count < 3);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Finished download process for Entitlement ID:{id} - Status:{downloadProgress.Status}");
                    
                    // Only a Completed download is handed to the install loop. The download flow
                    // ends here, and the install runs later on the install loop's thread.
                    if (downloadProgress.Status == DownloadStatus.Completed)
                    {
                        AddEntitlementIdToInstallManagerQueue(id);
                        _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Finished install process for Entitlement ID:{id}, Download Status: {downloadProgress.Status}.");
                        return;
                    }


                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    cancellationToken.ThrowIfCancellationRequested();

                    await Task.Delay(10, _cancellationTokenForShutdown);
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    ReportQueueStatusAsync(id);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Install didn't complete for Entitlement ID:{id}, Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Exception: {ex}");
                }
                finally
                {
                    if (_downloadAndInstallCancellationTokens.ContainsKey(id))
                    {
                        _downloadAndInstallCancellationTokens.TryRemove(id, out _);
                    }
                }

                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Task Exit for Entitlement ID:{id}.");

            }, _cancellationTokenForShutdown);

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAsync)} - Entitlement ID:{id} Exit.");
        }

        /// <summary>
        /// Starts the download, then polls every 500 ms. It reads the status twice per pass: the
        /// first read drives pause handling and reporting, and the second decides whether to keep
        /// waiting. It keeps waiting on Pending, InProgress or Pausing, on Unknown unless
        /// cancelled, and on Error while retries are below MaxDownloadRetries. It returns on
        /// Completed, Paused, Canceled and other statuses.
        /// </summary>
        private async Task StartDownloadAndWaitForFinishAsync(Guid id, DownloadAndInstallStatusArgs continuityStatusArgs, DownloadProgress downloadProgress, CancellationToken cancellationToken)
        {
            if (downloadProgress.Status == DownloadStatus.Pending || downloadProgress.Status == DownloadStatus.Unknown)
            {
                _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAndWaitForFinishAsync)} - Starting download process for Entitlement ID:{id}.");
                // The returned task is not awaited. Progress is followed only through the polling
                // below.
                _iD3Service.StartDownloadAsync(id);

                while (true)
                {
                    await Task.Delay(500, _cancellationTokenForShutdown);
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);

                    // Once the service reports Paused, the queued pause request has been honoured,
                    // and its entry is removed.
                    if (downloadProgress.Status == DownloadStatus.Paused)
                    {
                        RemoveDownloadIdFromQueue(id);
                    }

                    // Pause is requested from the service only while the download is Pending,
                    // InProgress or Unknown. After that the status shown is Pausing until the
                    // service reports Paused.
                    if (IsDownloadIdInQueuePausing(id))
                    {
                        if (downloadProgress.Status == DownloadStatus.Pending || downloadProgress.Status == DownloadStatus.InProgress || downloadProgress.Status == DownloadStatus.Unknown)
                        {
                            downloadProgress.Status = DownloadStatus.Pausing;
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAndWaitForFinishAsync)} - User has tried to pause download for Entitlement ID: {id}. Trying to pause...");
                            await _iD3Service.PauseDownloadAsync(id);
                            downloadProgress.Status = DownloadStatus.Pausing;
                        }
                    }
                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    ReportQueueStatusAsync(id);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAndWaitForFinishAsync)} - Waiting for Download to start for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);

                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartDownloadAndWaitForFinishAsync)} - Is cancel for shutdown: {_cancellationTokenForShutdown.IsCancellationRequested}, Is cancel for task: {cancellationToken.IsCancellationRequested}");

                    // Error with exactly MaxDownloadRetries retries is final and reported once
                    // more. A larger retry count matches none of the continue conditions below and
                    // also ends the loop.
                    if (downloadProgress.Status == DownloadStatus.Error && downloadProgress.Retries == DownloadSettings.MaxDownloadRetries)
                    {
                        ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                        break;
                    }

                    // Unknown is treated as not yet started and waited on, unless either token was
                    // cancelled. In that case the loop falls through to break.
                    if ((!_cancellationTokenForShutdown.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
                        && downloadProgress.Status == DownloadStatus.Unknown)
                    {
                        continue;
                    }

                    if (downloadProgress.Status == DownloadStatus.Pending
                        || downloadProgress.Status == DownloadStatus.InProgress
                        || downloadProgress.Status == DownloadStatus.Pausing
                        || (downloadProgress.Status == DownloadStatus.Error && downloadProgress.Retries < DownloadSettings.MaxDownloadRetries))
                    {
                        continue;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// The progress passed in is not updated here. The caller reads the status again after its
        /// delay.
        /// </summary>
        private async Task EnsureStatusesAreSetForStartingDownloadAsync(Guid id, DownloadProgress downloadProgress)
        {
            if (downloadProgress.Status != DownloadStatus.Pending && downloadProgress.Status != DownloadStatus.Unknown)
            {
                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(EnsureStatusesAreSetForStartingDownloadAsync)} - Download Status in unexpected State:{downloadProgress.Status} for Entitlement ID: {id}. Resetting to DownloadPending");
                await _iD3Service.ResetDownloadAndInstallStatusToPendingAsync(id);
            }
        }

        /// <summary>
        /// Reporting through the continuity args makes this the baseline for the flow's later
        /// reports.
        /// </summary>
        private void DetectAndReportInitialDownloadStatusWithPausingDetection(Guid id, DownloadAndInstallStatusArgs continuityStatusArgs, DownloadProgress downloadProgress)
        {
            if (IsDownloadIdInQueuePausing(id))
            {
                downloadProgress.Status = DownloadStatus.Pausing;
            }
            ReportDownloadStatus(continuityStatusArgs, downloadProgress);
            ReportQueueStatusAsync(id);
        }

        /// <summary>
        /// The in-flight check runs before Task.Run, unlike StartDownloadAsync, so a duplicate
        /// returns without scheduling any work. The in-flight marker itself is set later by
        /// StartDownloadAsync, and only on the download path.
        /// </summary>
        public async Task StartReinstallDownloadAsync(Guid id)
        {
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} Entitlement ID:{id} Enter.");

            if (_downloadAndInstallCancellationTokens.ContainsKey(id))
            {
                _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Already processing a request for Entitlement ID:{id}.");
                return;
            }

            await Task.Run(async () =>
            {
                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Task Enter for Entitlement ID:{id}.");

                try
                {
                    try
                    {
                        _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Detecting if installer exists for Entitlement ID:{id}.");
                        // If the service finds an earlier installer and resets its status, only
                        // the install is queued and the download is skipped. Otherwise the status
                        // is reset to pending and the full download flow runs.
                        if (await _iD3Service.DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync(id))
                        {
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Detected prexisting installer. Starting install for Entitlement ID:{id}.");
                            AddEntitlementIdToInstallManagerQueue(id);
                        }
                        else
                        {
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - No prexisting installer detected. Starting download and install for Entitlement ID:{id}.");
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Calling ResetDownloadAndInstallStatusToPendingAsync for Entitlement ID:{id}.");
                            await _iD3Service.ResetDownloadAndInstallStatusToPendingAsync(id);
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Calling StartDownloadAsync for Entitlement ID:{id}.");
                            await StartDownloadAsync(id);
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Task Canceled: {ex.Message} for Entitlement ID:{id}.");
                        throw;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} - Exception: {ex}");
                }

                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} Task Exit for Entitlement ID:{id}.");

            }, _cancellationTokenForShutdown);

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(StartReinstallDownloadAsync)} Entitlement ID:{id} Exit.");
        }

        /// <summary>
        /// Runs on the download loop's thread, without Task.Run. It reads both download and install
        /// progress. It then resumes or starts the download, or queues the install for a completed
        /// download whose install was cut short. Only the download branches wait for completion,
        /// and then queue the install on Completed.
        /// </summary>
        public async Task ResumeDownloadOrInstallAsync(Guid id)
        {
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadOrInstallAsync)} Entitlement ID:{id} Enter.");
            if (_downloadAndInstallCancellationTokens.ContainsKey(id))
            {
                _log?.Info($"Resume Install - Already processing a request for Entitlement ID:{id}.");
                return;
            }

            try
            {
                DownloadAndInstallStatusArgs continuityStatusArgs = new DownloadAndInstallStatusArgs() { Id = id };

                var cancellationToken = SetupCancellationTokenForEntitlementTask(id);

                InstallProgress installProgress = null;

                _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                cancellationToken.ThrowIfCancellationRequested();
                DownloadProgress downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                installProgress = await _iD3Service.GetInstallProgressAsync(id);
                _log?.Info($"Download Status for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                _log?.Info($"Install Status for Entitlement ID:{id} - Progress:{installProgress.Progress}, State:{installProgress.Status}");

                _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                cancellationToken.ThrowIfCancellationRequested();
                // Returns false for every case that needs no download wait, including the
                // install-only case, which has already been queued.
                var resumeDownload = ResumeDownloadBasedOnStatus(id, continuityStatusArgs, downloadProgress, installProgress);

                _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                cancellationToken.ThrowIfCancellationRequested();

                if (resumeDownload)
                {
                    await Task.Delay(500, _cancellationTokenForShutdown);
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                    if (IsDownloadIdInQueuePausing(id))
                    {
                        downloadProgress.Status = DownloadStatus.Pausing;
                    }
                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    ReportQueueStatusAsync(id);

                    _log?.Info($"Waiting for Download to Restart for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                    // It first waits while the download is still Paused after the resume request,
                    // then waits for it to finish. Both helpers log and swallow their own
                    // exceptions except cancellation, so the status check below always runs.
                    await WaitForDownloadToResumeAsync(id, continuityStatusArgs, cancellationToken);
                    await WaitForDownloadToFinishAsync(id, continuityStatusArgs, cancellationToken);

                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();
                    cancellationToken.ThrowIfCancellationRequested();

                    await Task.Delay(500, _cancellationTokenForShutdown);
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    ReportQueueStatusAsync(id);

                    _log?.Info($"Download Status for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");

                    // Same hand-off as in StartDownloadAsync: only Completed reaches the install
                    // queue.
                    if (downloadProgress.Status == DownloadStatus.Completed)
                    {
                        AddEntitlementIdToInstallManagerQueue(id);
                        _log?.Info($"Finished process for Entitlement ID:{id}, Download Status: {downloadProgress.Status}.");
                        return;
                    }

                    await Task.Delay(500, _cancellationTokenForShutdown);
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    _log?.Info($"Didn't start install for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadOrInstallAsync)} - Exception: {ex}");
            }
            finally
            {
                if (_downloadAndInstallCancellationTokens.ContainsKey(id))
                {
                    _downloadAndInstallCancellationTokens.TryRemove(id, out _);
                }
            }

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadOrInstallAsync)} Entitlement ID:{id} Exit.");
        }

        /// <summary>
        /// The service's download state decides the action. Paused or InProgress resumes the
        /// download, and Pending starts it; neither call is awaited. Completed with an install at
        /// Finalizing or Pending re-queues the install. Any other combination does nothing and
        /// returns false.
        /// </summary>
        private bool ResumeDownloadBasedOnStatus(Guid id, DownloadAndInstallStatusArgs continuityStatusArgs, DownloadProgress downloadProgress, InstallProgress installProgress)
        {
            var resumeDownload = false;
            if (downloadProgress.Status == DownloadStatus.Paused || downloadProgress.Status == DownloadStatus.InProgress)
            {
                _log?.Info($"Resuming download process for Entitlement ID:{id}.");
                _iD3Service.ResumeDownloadAsync(id);
                resumeDownload = true;
            }
            else if (downloadProgress.Status == DownloadStatus.Pending)
            {
                _log?.Info($"Starting download process for Entitlement ID:{id}.");
                _iD3Service.StartDownloadAsync(id);
                resumeDownload = true;
            }
            else if (downloadProgress.Status == DownloadStatus.Completed)
            {
                // A completed download with an install at Finalizing or Pending is shown as
                // installing and queued again. Other install statuses, such as Completed, are left
                // as they are.
                if (installProgress.Status == InstallStatus.Finalizing || installProgress.Status == InstallStatus.Pending)
                {
                    ReportInstallStatus(continuityStatusArgs, installProgress);
                    ReportQueueStatusAsync(id);
                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeDownloadBasedOnStatus)} Install has been paused. Resuming install by adding to Install queue for Entitlement ID:{id}.");
                    AddEntitlementIdToInstallManagerQueue(id);
                }
            }

            return resumeDownload;
        }

        /// <summary>
        /// Same polling shape as StartDownloadAndWaitForFinishAsync, with different waiting rules.
        /// Pending is waited on only while neither token is cancelled, and Unknown ends the wait
        /// instead of continuing.
        /// </summary>
        private async Task WaitForDownloadToFinishAsync(Guid id, DownloadAndInstallStatusArgs continuityStatusArgs, CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(500, _cancellationTokenForShutdown);
                    DownloadProgress downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);

                    if (downloadProgress.Status == DownloadStatus.Paused)
                    {
                        RemoveDownloadIdFromQueue(id);
                    }

                    if (IsDownloadIdInQueuePausing(id))
                    {
                        if (downloadProgress.Status == DownloadStatus.Pending || downloadProgress.Status == DownloadStatus.InProgress || downloadProgress.Status == DownloadStatus.Unknown)
                        {
                            downloadProgress.Status = DownloadStatus.Pausing;
                            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForDownloadToFinishAsync)} - User has tried to pause download for Entitlement ID: {id}. Trying to pause...");
                            await _iD3Service.PauseDownloadAsync(id);
                        }
                    }
                    ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                    ReportQueueStatusAsync(id);

                    _log?.Info($"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForDownloadToFinishAsync)} - Download Status for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");
                    downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);

                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForDownloadToFinishAsync)} - Is cancel for shutdown: {_cancellationTokenForShutdown.IsCancellationRequested}, Is cancel for task: {cancellationToken.IsCancellationRequested}");

                    if (downloadProgress.Status == DownloadStatus.Error && downloadProgress.Retries == DownloadSettings.MaxDownloadRetries)
                    {
                        ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                        return;
                    }

                    // Example: after CancelDownloadAsync cancels this entitlement's token, a
                    // Pending status no longer keeps the loop waiting. It falls through, matches
                    // none of the conditions below, and breaks.
                    if ((!_cancellationTokenForShutdown.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
                        && downloadProgress.Status == DownloadStatus.Pending)
                    {
                        continue;
                    }

                    if (downloadProgress.Status == DownloadStatus.Pausing
                        || downloadProgress.Status == DownloadStatus.InProgress
                        || (downloadProgress.Status == DownloadStatus.Error && downloadProgress.Retries < DownloadSettings.MaxDownloadRetries))
                    {
                        continue;
                    }

                    break;
                }
            }
            catch(OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForDownloadToFinishAsync)} - Exception: {ex}");
            }
        }

        /// <summary>
        /// Waits only if the download is Paused when first checked. It then polls every 500 ms
        /// until the status changes or either token is cancelled. If the first check shows any
        /// other status, it returns at once.
        /// </summary>
        private async Task WaitForDownloadToResumeAsync(Guid id, DownloadAndInstallStatusArgs continuityStatusArgs, CancellationToken cancellationToken)
        {
            try
            {
                DownloadProgress downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);

                if (downloadProgress != null && downloadProgress.Status == DownloadStatus.Paused)
                {
                    do
                    {
                        await Task.Delay(500, _cancellationTokenForShutdown);
                        downloadProgress = await _iD3Service.GetDownloadProgressAsync(id);
                        ReportDownloadStatus(continuityStatusArgs, downloadProgress);
                        ReportQueueStatusAsync(id);
                        _log?.Info($"Waiting for Download to Restart for Entitlement ID:{id} - Progress:{downloadProgress.Progress}, State:{downloadProgress.Status}, Retries:{downloadProgress.Retries}");

                    } while (!_cancellationTokenForShutdown.IsCancellationRequested && !cancellationToken.IsCancellationRequested && downloadProgress.Status == DownloadStatus.Paused);
                }
            }
            catch(OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(WaitForDownloadToResumeAsync)} - Exception: {ex}");
            }
        }

        /// <summary>
        /// Handles a cancel in two ways. A request still in the queue is dropped, and the service
        /// is told the app is not downloaded. A request already in progress has its flow's token
        /// cancelled and the service's download cancelled. Both paths first show Canceled to the
        /// UI.
        /// </summary>
        public async Task CancelDownloadAsync(Guid id)
        {
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} Entitlement ID:{id} Enter.");
            try
            {
                DownloadAndInstallStatusArgs statusArgs = new DownloadAndInstallStatusArgs() { Id = id, Status = DownloadAndInstallStatus.Unknown };
                DownloadProgress downloadProgress = new DownloadProgress() { Id = id, Status = DownloadStatus.Canceling };
                // Canceling maps to the Canceled combined status, which differs from the Unknown
                // starting status. The immediate report is therefore never suppressed.
                ReportDownloadStatus(statusArgs, downloadProgress);

                RemoveEntitlementFromAutoDownloadQueue(id);
                // A non-null result means the request had not been picked up yet, so no service
                // download exists to cancel.
                if (RemoveDownloadIdFromQueue(id) != null)
                {
                    // Canceling in the processing queue before download progress started
                    statusArgs.Status = DownloadAndInstallStatus.Canceled;
                    downloadProgress.Status = DownloadStatus.Canceled;
                    await _iD3Service.UpdateClientApplicationStatusAsync(id, ClientApplicationStatus.NotDownloaded, null);
                    ReportDownloadStatus(statusArgs, downloadProgress);
                    _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} - Cancel Entitlement ID:{id} before download progress started");
                }
                else
                {
                    // Waits for the service to create a download record. A null record means the
                    // flow was picked up but the service never started a download.
                    Download download = await _iD3Service.WaitForDownloadRecordReadyAsync(id, _cancellationTokenForShutdown);

                    _cancellationTokenForShutdown.ThrowIfCancellationRequested();

                    // Signals the running flow's polling loops to stop waiting. The finally block
                    // below then removes the source.
                    if (_downloadAndInstallCancellationTokens.ContainsKey(id))
                    {
                        _downloadAndInstallCancellationTokens[id].Cancel();
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} - Invoke cancel token for Entitlement ID:{id}");
                    }

                    if (download != null)
                    {
                        // Canceling after download progress started
                        await _iD3Service.CancelDownloadAsync(id);
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} - Cancel download progress started Entitlement ID:{id}");
                    }
                    else
                    {
                        // Canceling prior to download progress started
                        statusArgs.Status = DownloadAndInstallStatus.Canceled;
                        downloadProgress.Status = DownloadStatus.Canceled;
                        await _iD3Service.UpdateClientApplicationStatusAsync(id, ClientApplicationStatus.NotDownloaded, null);
                        ReportDownloadStatus(statusArgs, downloadProgress);
                        _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} - Cancel Entitlement ID:{id} due to the download progress not started");
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} - Exception: {ex}");
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} - Exception: {ex}");
            }
            finally
            {
                if (_downloadAndInstallCancellationTokens.ContainsKey(id))
                {
                    _downloadAndInstallCancellationTokens.TryRemove(id, out _);
                }
            }

            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(CancelDownloadAsync)} Entitlement ID: {id} Exit.");
        }

        /// <summary>
        /// Each entitlement is recorded as Unknown in the batch tracking before it is queued. The
        /// batch outcome therefore cannot be decided until every one of them has reported a status.
        /// TryAdd ignores an id already being tracked, but the status update and queueing still
        /// run.
        /// </summary>
        public async Task AutoDownloadAndInstallEntitlementsAsync(List<EntitlementInfo> entitlementInfos)
        {
            foreach (var entitlement in entitlementInfos)
            {
                _autoDownloadProcessingQueue.TryAdd(entitlement.Id, DownloadAndInstallStatus.Unknown);
                await _iD3Service.UpdateClientApplicationStatusAsync(entitlement.Id, ClientApplicationStatus.DownloadPending, ClientApplicationAutoDownloadStatus.Pending);
                await AddEntitlementIdToDownloadRequestQueueAsync(entitlement.Id);
            }
        }

        /// <summary>
        /// Queues a request for each new entitlement whose service status shows unfinished work. It
        /// finds them by status rather than by local state.
        /// </summary>
        public async Task ResumeManuallyInstallEntitlementsAsync()
        {
            var allEntitlements = await _iD3Service.GetEntitlementsAsync(WhichEntitlements.New);
            _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeManuallyInstallEntitlementsAsync)} - allEntitlements count:{allEntitlements.Count}");
            foreach (var entitlement in allEntitlements.Where(entitlement => entitlement.Status == EntitlementStatus.Downloading ||
                                                              entitlement.Status == EntitlementStatus.Downloaded ||
                                                              entitlement.Status == EntitlementStatus.Installing ||
                                                              entitlement.Status == EntitlementStatus.Canceling ||
                                                              entitlement.Status == EntitlementStatus.Finalizing).ToList())
            {
                _log?.Debug($"{nameof(DownloadAndInstallMngr)} - {nameof(ResumeManuallyInstallEntitlementsAsync)} - Entitlement ID:{entitlement.Id} - Progress:{entitlement.Progress}, State:{entitlement.Status}");
                // Downloading entitlements restart through the full download flow with Install.
                // Downloaded, Installing, Canceling and Finalizing entitlements use Resume, which
                // decides from the current service statuses whether to resume, start, re-queue the
                // install, or do nothing.
                AddEntitlementIdToDownloadQueue(entitlement.Id, entitlement.Status == EntitlementStatus.Downloading ? DownloadAction.Install : DownloadAction.Resume);
            }            
        }
    }
}
