using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Models;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading;
using Windows.Data.Json;
using Torritix.Digital.Delivery.Resource;
using Torritix.D3.Core.Common;
using System.Diagnostics.Eventing;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using Models = Torritix.D3.Core.Models;
using InstallProgress = Torritix.Digital.Delivery.Core.D3MessageData.InstallProgress;
using InstallStatus = Torritix.Digital.Delivery.Core.D3MessageData.InstallStatus;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
    public partial class D3Service : ID3Service, IFrameworkPlugin
    {
#if D3SERVICE_REPEATED_MEMBERS // a second version of WaitForDownloadRecordReadyAsync; the fuller one in D3Service.ProgressGuidanceAndReset.cs is built
        /// <summary>
        /// Polls the repository for the download record whose MessageId matches the id, until it
        /// carries a transfer job id. Returns null if none appears within the attempt limit.
        /// </summary>
        private async Task<Models.Download> WaitForDownloadRecordReadyAsync(Guid id, CancellationToken cancellationToken)
        {
            Models.Download downloadRecord;
            // 20 attempts with a 500 ms delay before each gives roughly 10 seconds of waiting,
            // plus query time.
            int max = 20;
            int count = 0;

            // count is incremented in the test, so the loop body runs exactly max times and count
            // is 1 on the first pass.
            while (count++ < max)
            {
                // The delay comes before the first query, so even a record that is already ready
                // costs one 500 ms wait. Cancellation throws out of the method instead of
                // returning null.
                await Task.Delay(500, cancellationToken);

                var downloadList = await _repository.SelectAsync<Models.Download>();
                downloadRecord = downloadList.FirstOrDefault(d => d.MessageId == id.ToString());

                // A record without a job id counts as not ready, so polling continues.
                if (!string.IsNullOrEmpty(downloadRecord?.BitsJobId))
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(WaitForDownloadRecordReadyAsync)} - id: {id} download record found, bits job id: {downloadRecord?.BitsJobId}, statue: {downloadRecord?.Status}, count: {count}");
                    return downloadRecord;
                }
            }

            _log?.Debug($"{nameof(D3Service)} - {nameof(WaitForDownloadRecordReadyAsync)} - download record not found");
            return null;
        }
#endif

        /// <summary>
        /// This task is used to determine the install progress of an application.
        /// </summary>
        /// <returns>InstallProgress object.</returns>
        public async Task<InstallProgress> GetInstallProgressAsync(Guid id)
        {
            // Returned as is when cancellation or an error is caught, so callers may receive
            // default Id, Status and Progress values.
            var progress = new InstallProgress();

            try
            {
                var clientApplication = await _repository.SelectAsync<ClientApplication>();
                var clientApplicationRecord = clientApplication.FirstOrDefault(t => t.MessageId == id);
                // Without a client application record, or for the three waiting statuses and
                // unmatched statuses, the application status stays InstallFailed.
                var appInstallStatus = InstallStatus.InstallFailed;

                if (clientApplicationRecord != null)
                {
                    // This maps the stored application status to a UI status, and the pairings are
                    // not name for name. For example, InstallStarted maps to InstallPaused and
                    // Installed maps to InstallInProgress. The else-if branch below depends on
                    // InstallStarted producing InstallPaused here.
                    switch (clientApplicationRecord.ApplicationStatus)
                    {
                        case Torritix.D3.Core.ClientApplicationStatus.WaitingForOSCritical:
                        case Torritix.D3.Core.ClientApplicationStatus.WaitingForSystemIdle:
                        case Torritix.D3.Core.ClientApplicationStatus.WaitingForOSCriticalAndSystemIdle:
                            break;
                        case Torritix.D3.Core.ClientApplicationStatus.ReadyToInstall:
                            appInstallStatus = InstallStatus.InstallFailed;
                            break;
                        case Torritix.D3.Core.ClientApplicationStatus.InstallStarted:
                            appInstallStatus = InstallStatus.InstallPaused;
                            break;
                        case Torritix.D3.Core.ClientApplicationStatus.InstallPaused:
                            appInstallStatus = InstallStatus.InstallComplete;
                            break;
                        case Torritix.D3.Core.ClientApplicationStatus.Installed:
                        case Torritix.D3.Core.ClientApplicationStatus.InstallFailed:
                        case Torritix.D3.Core.ClientApplicationStatus.DownloadComplete:
                        case Torritix.D3.Core.ClientApplicationStatus.DownloadSuccessful:
                        case Torritix.D3.Core.ClientApplicationStatus.NotWarrantied:
                            appInstallStatus = InstallStatus.InstallInProgress;
                            break;
                        case Torritix.D3.Core.ClientApplicationStatus.ApplicableUpdateExists:
                            appInstallStatus = InstallStatus.DownloadComplete;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - No Client Application record found for Entitlement ID: {id}");
                }

                var installs = _repository.Where<Models.Install>(t => t.MessageId == id.ToString());
                var install = installs.FirstOrDefault();

                progress.Id = id;
                // With no install record, Progress stays 100 and Status is the mapped application
                // status, except in the paused case below.
                progress.Progress = 100;
                progress.Status = appInstallStatus;

                if (install != null)
                {
                    // An install status outside the cases below keeps the stored InstallProgress
                    // together with the application-derived Status.
                    progress.Progress = install.InstallProgress;
                    switch (install.Status)
                    {
                        case Torritix.D3.Core.InstallStatus.InstallFailed:
                            progress.Status = InstallStatus.InstallFailed;
                            progress.Progress = 0;
                            break;
                        case Torritix.D3.Core.InstallStatus.ReadyToInstall:
                            progress.Status = InstallStatus.InstallInitiated;
                            progress.Progress = 80;
                            break;
                        case Torritix.D3.Core.InstallStatus.InstallInProgress:
                            progress.Status = InstallStatus.InstallInProgress;
                            progress.Progress = 80;
                            break;
                        case Torritix.D3.Core.InstallStatus.InstallPaused:
                            progress.Status = InstallStatus.InstallPaused;
                            progress.Progress = 90;
                            break;
                        case Torritix.D3.Core.InstallStatus.InstallComplete:
                            progress.Status = InstallStatus.InstallComplete;
                            progress.Progress = 100;
                            break;
                        case Torritix.D3.Core.InstallStatus.Downloaded:
                            progress.Status = InstallStatus.DownloadComplete;
                            progress.Progress = 0;
                            break;
                        case Torritix.D3.Core.InstallStatus.Updating:
                            progress.Status = InstallStatus.ApplicationUpdating;
                            progress.Progress = 0;
                            break;
                        default:
                            break;
                    }

                    _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - Install record found for Entitlement ID: {id} with Status: {install.Status}. Returning: Status: {progress.Status}, Progress: {progress.Progress}");
                }
                else if (appInstallStatus == InstallStatus.InstallPaused)
                {
                    progress.Status = InstallStatus.InstallInitiated;
                    progress.Progress = 80;
                    _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - App Status is InstallStarted and no Install record found for Entitlement ID: {id}. Setting Status to InstallPaused.");
                }
                else
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - No Install record found for Entitlement ID: {id}");
                }
            }
            catch (OperationCanceledException)
            {
                //Do nothing
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(D3Service)} - {nameof(GetInstallProgressAsync)} - UICommandError {ex.Message} ErrCode: UICMD-120");
                // The null-conditional on _repository yields a null Task when _repository is null.
                // Awaiting that throws, so this handler needs a repository.
                await _repository?.InsertAsync(new Models.Error()
                {
                    Type = ErrorType.Error,
                    Severity = ErrorSeverity.Error,
                    Source = ex.Source,
                    Code = "UICMD-120",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }

            return progress;
        }

        /// <summary>
        /// This task is used to set the install status of an application to InstallPaused.
        /// </summary>
        /// <returns>None</returns>
        public async Task SetInstallStatusToInstallPausedAsync(Guid id)
        {
            try
            {
                // The application record is set to InstallStarted, which GetInstallProgressAsync
                // reports as InstallPaused. Despite the method name, InstallPaused is never
                // written directly.
                var clientApplication = await _repository.SelectAsync<ClientApplication>();
                var clientApplicationRecord = clientApplication.FirstOrDefault(t => t.MessageId == id);

                if (clientApplicationRecord != null)
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - Setting Application Status to InstallStarted for Entitlement ID: {id}.");
                    clientApplicationRecord.ApplicationStatus = Torritix.D3.Core.ClientApplicationStatus.InstallStarted;
                    await _repository.UpdateAsync(clientApplicationRecord);

                    // The application record is already saved before this check. Cancellation here
                    // leaves it updated while the install record stays unchanged, and the
                    // exception is swallowed below.
                    _cancellationToken.ThrowIfCancellationRequested();

                    var installs = _repository.Where<Models.Install>(t => t.MessageId == id.ToString());
                    var install = installs.FirstOrDefault();

                    if (install != null)
                    {
                        _cancellationToken.ThrowIfCancellationRequested();

                        _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - Setting install status to InstallPaused for Entitlement ID: {id}.");
                        // The same query runs a second time, so a record removed in between is
                        // skipped rather than updated.
                        var existingInstall = _repository.Where<Models.Install>(t => t.MessageId == id.ToString()).FirstOrDefault();
                        if (existingInstall != null)
                        {
                            // ReadyToInstall at 80 matches what GetInstallProgressAsync reports as
                            // InstallInitiated at 80 percent.
                            existingInstall.InstallProgress = 80;
                            existingInstall.Status = Torritix.D3.Core.InstallStatus.ReadyToInstall;
                            await _repository.UpdateAsync(existingInstall);
                        }
                    }
                    else
                    {
                        _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - No Install record found for Entitlement ID: {id}");
                    }
                }
                else
                {
                    _log?.Debug($"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - No Client Application record found for Entitlement ID: {id}");
                }
            }
            catch (OperationCanceledException)
            {
                //Do nothing
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(D3Service)} - {nameof(SetInstallStatusToInstallPausedAsync)} - UICommandError {ex.Message} ErrCode: UICMD-129");
                await _repository?.InsertAsync(new Models.Error()
                {
                    Type = ErrorType.Error,
                    Severity = ErrorSeverity.Error,
                    Source = ex.Source,
                    Code = "UICMD-129",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Runs synchronously despite the async signature, because nothing is awaited. Every
        /// exception is logged and swallowed, so telemetry failures never reach the caller.
        /// </summary>
        public async Task SendNotificationETelemetryventAsync(string notificationType, string action)
        {
            try
            {
                // These parameter keys are the names the telemetry task reads, so they must not be
                // renamed on one side only.
                var context = new PluginContext {
                    Parameters = new Dictionary<string, object>
                        {
                            { "NotificationType", notificationType },
                            { "ClickOn", action },
                        }
                };

                RulesetResult result = Loader.SyncExecute("Torritix.D3.WinSvc.Plugins.TelemetryPlugin.TelemetryPlugin",
                    "Torritix.D3.WinSvc.Plugins.TelemetryPlugin.UUE.PushNotificationDataEventTask",
                    context,
                    debug: false);
                
                _log?.Debug($"{nameof(D3Service)} - {nameof(SendNotificationETelemetryventAsync)} - Returned from SyncExecute PushNotificationDataEventTask - Result: {result.Outcome}");
            }
            catch (Exception ex)
            {

                _log?.Error(ex, $"{nameof(D3Service)} - {nameof(SendNotificationETelemetryventAsync)} - Push notification data telemetry event failed. {ex.Message}");
            }
        }
    }

}
