using Torritix.D3.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Client.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.D3.Core.Models;

namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    /// <summary>
    /// Interface object for Torritix Digital Delivery Service to manage installs
    /// </summary>
    public interface ID3Service : IFrameworkPlugin
    {
        /// <summary>
        /// Sets a flag to indicate to Agent that the action was taken in our notification experience. This can not be undone.
        /// </summary>
        Task SetActionTakenAsync( Guid id);
        /// <summary>
        /// Reports whether any entitlement currently calls for a notification to the user.
        /// </summary>
        Task<bool> HasEntitlementsToNotifyAsync();
        /// <summary>
        /// Reports whether the out-of-box experience criteria for showing notifications are met.
        /// </summary>
        Task<bool> DoesItMeetOobeCriteriaAsync();

        /// <summary>
        /// Returns the entitlements selected by the given filter; the list may be empty.
        /// </summary>
        Task<List<EntitlementInfo>> GetEntitlementsAsync(WhichEntitlements whichEntitlements);

        /// <summary>
        /// Applies a single snooze span to entitlement reminders rather than a per-entitlement
        /// span.
        /// </summary>
        Task SetEntitlementsSnoozeTimeSpanAsync(TimeSpan snoozeTimeSpan);

        /// <summary>
        /// Starts downloading a entitlement. 
        /// </summary>
        /// <param name="id">The entitlement ID to download</param>
        Task StartDownloadAsync(Guid id);

        /// <summary>
        /// Pauses a current download.
        /// </summary>
        Task PauseDownloadAsync(Guid id);

        /// <summary>
        /// Resume a paused download
        /// </summary>
        Task ResumeDownloadAsync(Guid id);

        /// <summary>
        /// Cancels a download
        /// </summary>
        Task CancelDownloadAsync(Guid id);

        /// <summary>
        /// Gets the Download Progress from Website given the Entitlement ID 
        /// </summary>
        /// <param name="id">EntitlementId</param>
        /// <returns>Downlaod progress with entitlementId</returns>
        Task<DownloadProgress> GetDownloadProgressAsync(Guid id);

        /// <summary>
        /// Start Installing the updates for the entitlement ID.
        /// </summary>
        /// <param name="id">The entitlement ID to begin the install.</param>
        Task StartInstallAsync(Guid id);

        /// <summary>
        /// Reset both Download and Install Status to Pending
        /// </summary>
        /// <param name="id">The entitlement ID to override the install status.</param>
        Task ResetDownloadAndInstallStatusToPendingAsync(Guid id);

        /// <summary>
        /// Reset Install Status to Pending
        /// </summary>
        /// <param name="id">The entitlement ID to override the install status.</param>
        Task ResetInstallStatusToPendingAsync(Guid id);

        /// <summary>
        /// Reset Install Status to install paused
        /// </summary>
        /// <param name="id">The entitlement ID to override the install status.</param>
        Task SetInstallStatusToInstallPausedAsync(Guid id);

        /// <summary>
        /// Detect if preexisting exe type.if yes then change the status of those update to "StartReinstallPending"
        /// </summary>
        /// <param name="id">The entitlement ID to override the install status.</param>
        Task<bool> DetectPrexistingInstallAndResetStatusForInstallToStartReinstallAsync(Guid id);

        /// <summary>
        /// Gets the Install Progress for the passed in entitlement ID.
        /// </summary> 
        /// <param name="id">The entitlement ID to with which to return install progress</param>
        Task<InstallProgress> GetInstallProgressAsync(Guid id);

        /// <summary>
        /// Gets the Guidance for the passed in Entitlement ID.
        /// </summary>
        /// <param name="id">The entitlement ID with which to return guidance. </param>
        /// <returns>A Guidance data object.</returns>
        Task<Guidance> GetGuidanceAsync(Guid id);

        /// <summary>
        /// Causes something to happen that will assist the user in following the provided guidance.
        /// </summary>
        /// <param name="id">The entitlement ID for which to open the guidance url.</param>
        Task OpenGuidanceTargetAsync(Guid id);

        /// <summary>
        /// Reset State of D3
        /// </summary>
        Task ResetAsync();

        /// <summary>
        /// Updates Client Application's Status
        /// </summary>
        /// <param name="id">The entitlement ID witch to update.</param>
        /// <param name="status">The status to update to. Indicates if the client application update has been snoozed or install after presentation.</param>
        /// <param name="autoDownloadStatus">The auto download status to set</param>
        Task UpdateClientApplicationStatusAsync(Guid id, ClientApplicationStatus? status = null,
            ClientApplicationAutoDownloadStatus? autoDownloadStatus = null);
        /// <summary>
        /// Wait for download record MOF schema effect on CIM
        /// </summary>
        Task<Download> WaitForDownloadRecordReadyAsync(Guid id, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a telemetry event naming the notification type and the action taken on it.
        /// </summary>
        Task SendNotificationETelemetryventAsync(string notificationType, string action);
    }
}
