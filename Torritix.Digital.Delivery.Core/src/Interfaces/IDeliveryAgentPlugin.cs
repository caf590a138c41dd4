/*
 * Contract for the delivery agent plugin, extending IFrameworkPlugin. Every member is asynchronous
 * or an event, and per-item operations take an entitlement's Guid: listing entitlements and
 * guidance, starting, pausing, resuming, reinstalling or canceling a download-and-install, and
 * refreshing the entitlement list. State changes for initialization, downloads and refreshes are
 * pushed through three events.
 */
using Torritix.Client.Framework.Common;
using Torritix.Digital.Delivery.Core.D3MessageData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Digital.Delivery.Core.Interfaces
{
    public interface IDeliveryAgentPlugin : IFrameworkPlugin
    {
        event EventHandler<bool> ServiceFinishedInitializingEvent;
        Task<bool> GetIsServiceInitializedAsync();
        Task SetSnoozeDeltaAsync(int deltaInMinutes);
        Task<int> GetSnoozeSelectedIndex();
        //// Events and Methods for Entitlements
        Task<List<EntitlementInfo>> GetEntitlementsAsync(WhichEntitlements whichEntitlements);
        Task<PurchasedAppsViewMode> GetPurchasedAppsViewModeAsync();
        Task SetActionWasTaken(Guid id);
        Task<Guidance> GetGuidanceAsync(Guid id);
        Task OpenGuidanceTargetAsync(Guid id);

        ////// Events and Methods for Downloads     
        event EventHandler<DownloadAndInstallStatusArgs> DownloadAndInstallStatusChangeEvent;
        /// <summary>
        /// Start, pause, resume, reinstall and cancel return no result, so the state they produce
        /// can only be observed through DownloadAndInstallStatusChangeEvent or later queries.
        /// </summary>
        Task StartDownloadAndInstallAsync(Guid id);
        Task PauseDownloadAndInstallAsync(Guid id);
        Task ResumeDownloadAndInstallAsync(Guid id);

        Task StartReinstallAsync(Guid id);

        Task CancelDownload(Guid id);

        event EventHandler<bool> RefreshingEntitlementsStatusChangeEvent;
        Task RefreshEntitlementsAsync();
        Task<bool> GetIsRefreshingEntitlementsAsync();
    }
}
