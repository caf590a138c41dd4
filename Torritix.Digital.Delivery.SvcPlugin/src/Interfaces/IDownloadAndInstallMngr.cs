/*
 * Contract for queuing, starting, pausing, resuming and cancelling downloads and installs by
 * entitlement ID. Status changes are reported through an event, and two read-only flags expose
 * whether work is in progress.
 */
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public interface IDownloadAndInstallMngr
    {
        bool IsAutoDownloadInProgress { get; }
        bool IsDownloadOrIntallInProgress { get; }

        /// <summary>
        /// Takes a whole list of entitlements at once, unlike the other start and queue methods,
        /// which each take one Guid.
        /// </summary>
        Task AutoDownloadAndInstallEntitlementsAsync(List<EntitlementInfo> entitlementInfos);
        Task AddEntitlementIdToDownloadRequestQueueAsync(Guid id);
        Task AddReinstallToRequestQueueAsync(Guid id);
        Task PauseDownloadAndInstallInRequestQueueAsync(Guid id);
        Task ResumeDownloadAndInstallInRequestQueueAsync(Guid id);
        Task StartDownloadAsync(Guid id);
        Task StartReinstallDownloadAsync(Guid id);
        Task ResumeDownloadOrInstallAsync(Guid id);

        /// <summary>
        /// Subscribers receive the sender and a DownloadAndInstallStatusArgs on each raise.
        /// </summary>
        event EventHandler<DownloadAndInstallStatusArgs> DownloadAndInstallStatusChangeEvent;

        Task<List<EntitlementInfo>> GetEntitlementsAsync(WhichEntitlements whatToShow);

        Task ResumeManuallyInstallEntitlementsAsync();

        Task CancelDownloadAsync(Guid id);
    }
}
