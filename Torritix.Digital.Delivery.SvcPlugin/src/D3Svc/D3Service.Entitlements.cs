/*
 * Builds the entitlement lists and notification counts that the service reports, from Notification
 * rows joined to ClientApplication rows by MessageId in the repository. GetEntitlementsAsync picks
 * one of three private queries, and each query turns matched records into EntitlementInfo values
 * through SetEntitlementStatus and its two helpers, which read Install and Download rows for
 * progress. Some reads also write back: the notify path moves NextDisplayTime a day ahead, the
 * view path can stamp DisplayedOn, and snoozing resets NextDisplayTime on every notification.
 * Failures are logged, stored as Error rows with a UICMD code, and the caller gets whatever was
 * collected so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Core.Constants;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;
using Torritix.D3.WinSvc.PluginManager;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using DownloadStatus = Torritix.D3.Core.DownloadStatus;
using InstallStatus = Torritix.D3.Core.InstallStatus;

namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc;

public partial class D3Service : ID3Service, IFrameworkPlugin
{
    /// <summary>
    /// Acts only when the count is zero, by removing the registry flag if it exists; a non-zero
    /// count neither creates nor changes the setting.
    /// </summary>
    private void SetD3HasEntitlementsToShowBasedOnNotificationCount(int notificationCount)
    {
        if (notificationCount == 0)
        {
            _log?.Info("D3Service - SetD3HasEntitlementsToShowBasedOnNotificationCount - Notify BELVEDOR D3 has no entitlements to show");

            if (RegistryHelper.SettingExists(RegistrySettings.D3HasEntitlementsToShow))
            {
                RegistryHelper.DeleteSetting(RegistrySettings.D3HasEntitlementsToShow);
            }
        }
    }

    /// <summary>
    /// Returns true once at least 60 minutes have passed since _TimeExitedOobe, and false inside
    /// that window. Each call also writes a debug line and an event log entry.
    /// </summary>
    private bool hasOobeQuietPeriodExpired()
    {
        bool retVal = true;

        TimeSpan quietTimeout = new(0, 60, 0);
        // If _TimeExitedOobe lies in the future, the delta is negative and therefore below the
        // timeout, so the method returns false.
        TimeSpan timeDelta = DateTime.UtcNow - _TimeExitedOobe;
        if (timeDelta < quietTimeout)
        {
            _log?.Debug($"D3Service - hasOobeQuietPeriodExpired - System OOBE Finished. The Windows one hour quiet period has not expired. Exited OOBE at {_TimeExitedOobe}. Time delta is {timeDelta}.");
            EventLogHelper.WriteEvent($"System OOBE Finished. The Windows one hour quiet period has not expired. Exited OOBE at {_TimeExitedOobe}. Time delta is {timeDelta}.");
            retVal = false;
        }
        else
        {
            _log?.Debug($"D3Service - hasOobeQuietPeriodExpired - System OOBE Finished. Windows quiet period has expired. Time delta was {timeDelta}");
            EventLogHelper.WriteEvent($"System OOBE Finished. Windows quiet period has expired. Time delta was {timeDelta}");
            // Clears _RanOobe only on the expired branch; while the quiet period is still running
            // the flag is left as it was.
            _RanOobe = false;
        }

        return retVal;
    }

    /// <summary>
    /// Counts notifications whose NextDisplayTime is set and not later than now. This is the same
    /// filter the notify path uses with ignoreDisplayedOn true, but here nothing is updated.
    /// </summary>
    public async Task<int> GetNotificationCountAsync(IClientDataRepository clientDataRepository)
    {
        _log?.Debug($"D3Service - GetNotificationCountAsync - Entering {nameof(GetNotificationCountAsync)}.");

        int count = 0;

        try
        {
            // Reads from the repository passed in by the caller, while a failure is recorded
            // through _repository.
            IEnumerable<Notification> notificationModels = await clientDataRepository.SelectAsync<Notification>();
            count = notificationModels.Count(n => n.NextDisplayTime.HasValue && n.NextDisplayTime <= DateTime.UtcNow);
        }
        catch (OperationCanceledException e)
        {
            _log?.Info("D3Service - GetNotificationCountAsync - Operation was canceled in " + nameof(GetNotificationCountAsync) + ". Reason: " + e.Message);
        }
        catch (Exception e)
        {
            _log?.Error(e, "D3Service - GetNotificationCountAsync - UICommandError " + e.Message + " ErrCode: UICMD-115");
            // On any failure other than cancellation the method still returns 0, so callers cannot
            // tell an error from having no due notifications.
            await _repository?.InsertAsync(new Error()
            {
                Type = ErrorType.Error,
                Severity = ErrorSeverity.Severity1,
                Source = e.Source,
                Code = "UICMD-115",
                Description = e.Message,
                Exception = e.ToString()
            });
        }

        _log?.Debug($"D3Service - GetNotificationCountAsync - Exiting {nameof(GetNotificationCountAsync)} with count: {count}.");

        return count;
    }

    public async Task<List<EntitlementInfo>> GetEntitlementsAsync(WhichEntitlements whichEntitlements)
    {
        _log?.Debug($"D3Service - GetEntitlementsAsync - GetEntitlementsAsync enter");
        List<EntitlementInfo> entitlements = new List<EntitlementInfo>();

        // The try sits inside the delegate, so a failure in a query becomes an empty or partial
        // list. If _cancellationToken is already canceled before the delegate starts, the task is
        // canceled and the exception reaches the caller.
        return await Task.Run(async () =>
        {
            try
            {
                // An enum value not covered by a case leaves the list empty.
                switch (whichEntitlements)
                {   
                    case WhichEntitlements.NotifiedOnly:
                        // Passing true makes the notify query ignore DisplayedOn, so notifications
                        // already shown in a view are still returned once they are due again.
                        entitlements = await GetEntitlementsToNotifyAsync(true);
                        break;
                    case WhichEntitlements.OnlyPendingAndPausedDownloads:
                        entitlements = await GetEntitlementsForAutoDownloadAsync();
                        break;
                    case WhichEntitlements.ViewersWantToSeeDefault:
                        entitlements = await GetEntitlementsForViewAsync(true);
                        break;
                    case WhichEntitlements.DevelopersMostlyWant:
                        // Passing false lists entitlements without stamping DisplayedOn, so this
                        // option has no effect on the notification state.
                        entitlements = await GetEntitlementsForViewAsync(false);
                        break;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _log?.Error(ex, "D3Service - GetEntitlementsAsync - UICommandError " + ex.Message + " ErrCode: UICMD-112");
                await _repository?.InsertAsync(new Error()
                {
                    Type = ErrorType.Error,
                    Severity = ErrorSeverity.Severity1,
                    Source = ex.Source,
                    Code = "UICMD-112",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }

            return entitlements;
        }, _cancellationToken);
    }

    /// <summary>
    /// Returns notifications that are due (NextDisplayTime set and not in the future). When
    /// ignoreDisplayedOn is false, it also skips any already stamped by the view path. Each
    /// returned notification is pushed a day ahead, so a second call within 24 hours returns none
    /// of them.
    /// </summary>
    private async Task<List<EntitlementInfo>> GetEntitlementsToNotifyAsync(bool ignoreDisplayedOn = false)
    {
        _log?.Debug($"D3Service - GetEntitlementsToNotifyAsync - GetEntitlementsToNotify enter");
        List<EntitlementInfo> entitlementInfos = new List<EntitlementInfo>();

        try
        {
            IEnumerable<Notification> notifications = await _repository.SelectAsync<Notification>();
            IEnumerable<Notification> notifyNotifications = ignoreDisplayedOn
                ? notifications.Where(n => n.NextDisplayTime is not null && n.NextDisplayTime <= DateTime.UtcNow)
                : notifications.Where(n => n.DisplayedOn == null && n.NextDisplayTime is not null && n.NextDisplayTime <= DateTime.UtcNow);

            // Updates are saved one at a time. If a later update throws, the earlier ones stay
            // saved and the caller still gets the entries added before the failure.
            foreach (Notification notification in notifyNotifications)
            {
                EntitlementInfo entitlementInfo = new EntitlementInfo(notification.MessageId,
                    notification.AppTitle, notification.Icon);
                entitlementInfos.Add(entitlementInfo);
                // Uses its own UtcNow reading, so each notification's next time is one day after
                // it was processed, not after the query ran.
                notification.NextDisplayTime = DateTime.UtcNow.AddDays(1);
                await _repository.UpdateAsync(notification);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _log?.Error(ex, "D3Service - GetEntitlementsToNotifyAsync - UICommandError " + ex.Message + " ErrCode: UICMD-116");
            await _repository?.InsertAsync(new Error()
            {
                Type = ErrorType.Error,
                Severity = ErrorSeverity.Severity1,
                Source = ex.Source,
                Code = "UICMD-116",
                Description = ex.Message,
                Exception = ex.ToString()
            });
        }

        return entitlementInfos;
    }

    private async Task<List<EntitlementInfo>> GetEntitlementsForAutoDownloadAsync()
    {
        _log?.Debug($"D3Service - GetEntitlementsForAutoDownloadAsync - GetEntitlementsForAutoDownloadAsync enter");
        // Unlike the view path, this one writes nothing back and keeps only entries whose mapped
        // status is in the set below.
        List<EntitlementInfo> entitlementInfos = new List<EntitlementInfo>();
        // Only these mapped states count as pending or paused auto-download work. Anything else,
        // including failures, is left out of the result.
        HashSet<EntitlementStatus> validAutoDownloadStates = new HashSet<EntitlementStatus> { EntitlementStatus.DetailResend, EntitlementStatus.DownloadQueued, EntitlementStatus.DownloadStarted, EntitlementStatus.UserInteractionDownloadPaused, EntitlementStatus.DownloadCompleted, EntitlementStatus.InstallStarted, EntitlementStatus.AwaitingInstall };
        try
        {
            IEnumerable<Notification> notifications = await _repository.SelectAsync<Notification>();
            IEnumerable<ClientApplication> clientAppRecords = await _repository.SelectAsync<ClientApplication>();

            // Notifications with no ClientApplication of the same MessageId are dropped, and if
            // several match, the first is used. The query is deferred, so it runs during the
            // foreach, scanning every ClientApplication for each notification.
            var filteredRecords = notifications.Select(notification => new
            {
                notification,
                appToDownload = clientAppRecords.FirstOrDefault(t => t.MessageId == notification.MessageId)
            })
            .Where(d => d.appToDownload != null)
            .Select(d => new
            {
                d.notification,
                d.appToDownload,
                entitlementInfo = new EntitlementInfo(d.notification.MessageId, d.notification.AppTitle, d.notification.Icon)
            })
            .Select(d => (d.notification, d.appToDownload, d.entitlementInfo));

            foreach (var (notification, appToDownload, entitlementInfo) in filteredRecords)
            {
                // Besides the direct mappings, AwaitingInstall and UserInteractionDownloadPaused
                // come from the two helper methods, so entries in those states depend on Install
                // and Download rows.
                SetEntitlementStatus(notification, appToDownload, entitlementInfo);
                if (validAutoDownloadStates.Contains(entitlementInfo.Status))
                {
                    entitlementInfos.Add(entitlementInfo);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _log?.Error(ex, "D3Service - GetEntitlementsForAutoDownloadAsync - UICommandError " + ex.Message + " ErrCode: UICMD-117");
            await _repository?.InsertAsync(new Error()
            {
                Type = ErrorType.Error,
                Severity = ErrorSeverity.Severity1,
                Source = ex.Source,
                Code = "UICMD-117",
                Description = ex.Message,
                Exception = ex.ToString()
            });
        }

        return entitlementInfos;
    }

    /// <summary>
    /// Maps the application's status onto entitlementInfo and changes only that object. The failure
    /// statuses grouped at the end, and any value not listed, leave Status at whatever the
    /// EntitlementInfo constructor set.
    /// </summary>
    private void SetEntitlementStatus(Notification notification, ClientApplication appToDownload, EntitlementInfo entitlementInfo)
    {
        switch (appToDownload.ApplicationStatus)
        {
            case ClientApplicationStatus.AppAvDetected:
                entitlementInfo.Status = EntitlementStatus.InstallStartedAvDetected;
                break;
            case ClientApplicationStatus.Quarantine:
                entitlementInfo.Status = EntitlementStatus.InstallStartedQuarantine;
                break;
            case ClientApplicationStatus.CanRun:
                // Only CanRun and HashValidated copy the license key, with the installer name
                // going into LinkUrl; the other statuses leave both fields untouched.
                entitlementInfo.LicenseKey = appToDownload.LicenseKey;
                entitlementInfo.LinkUrl = appToDownload.InstallerName;
                entitlementInfo.Status = EntitlementStatus.InstallStartedCanRun;
                break;
            case ClientApplicationStatus.HashValidated:
                entitlementInfo.LicenseKey = appToDownload.LicenseKey;
                entitlementInfo.LinkUrl = appToDownload.InstallerName;
                entitlementInfo.Status = EntitlementStatus.DownloadCompletedNotValidated;
                break;
            case ClientApplicationStatus.AddedToBelvedor:
                entitlementInfo.Status = EntitlementStatus.DetailResend;
                break;
            case ClientApplicationStatus.Hidden:
                entitlementInfo.Status = EntitlementStatus.Hidden;
                break;
            case ClientApplicationStatus.InstallSucceeded:
                entitlementInfo.Status = EntitlementStatus.InstallSucceeded;
                break;
            case ClientApplicationStatus.InstallStarted:
                // The install and download cases pass the notification on because the helpers look
                // up their rows by its MessageId.
                HandleInstallStartedCase(entitlementInfo, notification);
                break;
            case ClientApplicationStatus.DownloadPaused:
                HandleDownloadPausedCase(entitlementInfo, notification);
                break;
            case ClientApplicationStatus.DownloadQueued:
                entitlementInfo.Status = EntitlementStatus.DownloadQueued;
                break;
            case ClientApplicationStatus.DownloadStarted:
                entitlementInfo.Status = EntitlementStatus.DownloadStarted;
                break;
            case ClientApplicationStatus.DownloadCompleted:
                entitlementInfo.Status = EntitlementStatus.DownloadCompleted;
                break;
            case ClientApplicationStatus.DownloadFailed:
                entitlementInfo.Status = EntitlementStatus.DownloadFailed;
                break;
            case ClientApplicationStatus.Removed:
                entitlementInfo.Status = EntitlementStatus.Removed;
                break;
            case ClientApplicationStatus.InstallFailed:
            case ClientApplicationStatus.AdapterFailure:
            case ClientApplicationStatus.InvalidInstaller:
            case ClientApplicationStatus.ConflictingAdapter:
            case ClientApplicationStatus.NoCredentials:
            case ClientApplicationStatus.MissingAdapter:
            case ClientApplicationStatus.HashFailedValidation:
            default:
                break;
        }
    }

    /// <summary>
    /// Lists every notification that has a matching ClientApplication, whatever its status. When
    /// setDisplayedOn is true, it stamps each with the current time, which removes it from the
    /// notify query used with ignoreDisplayedOn false.
    /// </summary>
    private async Task<List<EntitlementInfo>> GetEntitlementsForViewAsync(bool setDisplayedOn = true)
    {
        _log?.Debug($"D3Service - GetEntitlementsForViewAsync - GetEntitlementsForView enter");
        List<EntitlementInfo> entitlementInfos = new List<EntitlementInfo>();

        try
        {
            IEnumerable<Notification> notifications = await _repository.SelectAsync<Notification>();
            IEnumerable<ClientApplication> clientAppRecords = await _repository.SelectAsync<ClientApplication>();

            // The same join as the auto-download path: unmatched notifications are dropped and the
            // first matching ClientApplication wins.
            var filteredRecords = notifications.Select(notification => new
            {
                notification,
                appToDownload = clientAppRecords.FirstOrDefault(t => t.MessageId == notification.MessageId)
            })
            .Where(d => d.appToDownload != null)
            .Select(d => new
            {
                d.notification,
                d.appToDownload,
                entitlementInfo = new EntitlementInfo(d.notification.MessageId, d.notification.AppTitle, d.notification.Icon)
            })
            .Select(d => (d.notification, d.appToDownload, d.entitlementInfo));

            foreach (var (notification, appToDownload, entitlementInfo) in filteredRecords)
            {
                SetEntitlementStatus(notification, appToDownload, entitlementInfo);
                entitlementInfos.Add(entitlementInfo);

                if (setDisplayedOn) // set false if developers want to see the entitlements w/o moving the normal needle
                {
                    // Saved one row at a time, so a failure partway leaves earlier rows stamped
                    // and returns the partial list.
                    notification.DisplayedOn = DateTime.UtcNow;
                    await _repository.UpdateAsync(notification);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // This path logs and stores the same error code as the auto-download path, so the two
            // cannot be told apart by code.
            _log?.Error(ex, "D3Service - GetEntitlementsForViewAsync - UICommandError " + ex.Message + " ErrCode: UICMD-117");
            await _repository?.InsertAsync(new Error()
            {
                Type = ErrorType.Error,
                Severity = ErrorSeverity.Severity1,
                Source = ex.Source,
                Code = "UICMD-117",
                Description = ex.Message,
                Exception = ex.ToString()
            });
        }

        return entitlementInfos;
    }

    /// <summary>
    /// Starts from InstallStarted and downgrades to AwaitingInstall with progress 80 when there is
    /// no Install row or when the row's status is InstallInterrupted. Otherwise Progress is left as
    /// it was.
    /// </summary>
    private void HandleInstallStartedCase(EntitlementInfo entitlementInfo, Notification notification)
    {
        entitlementInfo.Status = EntitlementStatus.InstallStarted;
        // The Install MessageId is compared as a string, so the notification's MessageId is
        // converted with ToString inside the expression.
        System.Linq.Expressions.Expression<Func<Install, bool>> installExpression = t => t.MessageId == notification.MessageId.ToString();
        // A synchronous repository query, run inside the async callers for each matched
        // notification in this state.
        Install? installModel = _repository.Where(installExpression).FirstOrDefault();
        if (installModel == null || installModel.Status == InstallStatus.InstallInterrupted)
        {
            entitlementInfo.Status = EntitlementStatus.AwaitingInstall;
            entitlementInfo.Progress = 80;
        }
    }

    /// <summary>
    /// Sets the paused status first, then fills in Progress from the Download row. With no row,
    /// progress is 0. With a Paused row, progress is scaled down. For any other download status,
    /// Progress is left unchanged.
    /// </summary>
    private void HandleDownloadPausedCase(EntitlementInfo entitlementInfo, Notification notification)
    {
        entitlementInfo.Status = EntitlementStatus.UserInteractionDownloadPaused;
        System.Linq.Expressions.Expression<Func<Download, bool>> downloadExpression = t => t.MessageId == notification.MessageId.ToString();
        Download? downloadModel = _repository.Where(downloadExpression).FirstOrDefault();
        if (downloadModel == null)
        {
            entitlementInfo.Progress = 0;
        }
        else if (downloadModel.Status == DownloadStatus.Paused)
        {
            if (downloadModel.DownloadProgress > 0)
            {
                // Keeps the part left after subtracting the truncated 80 percent. For example, 50
                // gives 50 - 40 = 10, and 7 gives 7 - (int)5.6 = 7 - 5 = 2, so truncation can
                // leave slightly more than a fifth.
                entitlementInfo.Progress = downloadModel.DownloadProgress - (int)(downloadModel.DownloadProgress * .8);
            }
            else
            {
                entitlementInfo.Progress = 0;
            }
        }
    }

    /// <summary>
    /// Moves every notification, due or not, to now plus the given span. A zero span makes them all
    /// due at once, and a negative one places them in the past.
    /// </summary>
    public async Task SetEntitlementsSnoozeTimeSpanAsync(TimeSpan snoozeTimeSpan)
    {
        _log?.Debug($"D3Service - {nameof(SetEntitlementsSnoozeTimeSpanAsync)} - {nameof(SetEntitlementsSnoozeTimeSpanAsync)} snooze selection: {snoozeTimeSpan} enter");
        await Task.Run(async () =>
        {
            try
            {
                IEnumerable<Notification> notifications = await _repository.SelectAsync<Notification>();
                foreach (Notification notification in notifications)
                {
                    // UtcNow is read for each row, so the stored times differ slightly across
                    // notifications.
                    notification.NextDisplayTime = DateTime.UtcNow.Add(snoozeTimeSpan);
                    await _repository.UpdateAsync(notification);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Failures and cancellations are caught inside the delegate, so the returned task
                // only faults if the error insert itself throws, and it is only canceled if the
                // token fires before the delegate starts.
                _log?.Error(ex, $"D3Service - {nameof(SetEntitlementsSnoozeTimeSpanAsync)} - UICommandError " + ex.Message + " ErrCode: UICMD-118");
                await _repository?.InsertAsync(new Error()
                {
                    Type = ErrorType.Error,
                    Severity = ErrorSeverity.Severity1,
                    Source = ex.Source,
                    Code = "UICMD-118",
                    Description = ex.Message,
                    Exception = ex.ToString()
                });
            }
        }, _cancellationToken);
    }
}
