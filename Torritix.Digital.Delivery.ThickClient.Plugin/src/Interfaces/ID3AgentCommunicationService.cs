using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    /// <summary>
    /// Contract for talking to the background agent. Install actions take the entitlement Id, and
    /// progress arrives through the events rather than through the returned tasks.
    /// </summary>
    public interface ID3AgentCommunicationService
    {
        //indicates whether d3 client is available or not
        public event EventHandler<bool> IsAgentAvailabileChanged;

        /// <summary>
        /// Returns true if agent (D3Client) is available.
        /// </summary>
        Task<bool> IsAgentAvailable();

        /// <summary>
        /// The bool reports the initialized state; pair it with GetIsServiceInitializedAsync so a
        /// subscriber attaching late still learns the current state.
        /// </summary>
        event EventHandler<bool> ServiceFinishedInitializingEvent;

        Task<bool> GetIsServiceInitializedAsync();

        Task<PurchasedAppsViewMode> GetPurchasedAppsViewModeAsync();

        /// <summary>
        /// Records on the agent side that the user acted on this entitlement.
        /// </summary>
        Task SetActionWasTaken(Guid id);

        Task<List<EntitlementInfo>> GetEntitlements();

        /// <summary>
        /// Raise telemetry events into D3's application log
        /// </summary>
        /// <param name="eventGuid">The event type</param>
        /// <param name="tag">Additional event info</param>
        void RaiseTelemetryEvent(string eventGuid, string tag);

        Task<Guidance> GetGuidance(Guid id);

        Task OpenGuidanceTargetAsync(Guid id);

        /// <summary>
        /// Status for every install arrives here; handlers must match the item by its Id.
        /// </summary>
        event EventHandler<DownloadAndInstallStatusArgs> DownloadAndInstallStatusChangeEvent;

        Task StartInstall(Guid id);

        Task PauseInstall(Guid id);

        Task ResumeInstall(Guid id);

        Task Reinstall(Guid id);

        Task CancelDownload(Guid id);

        /// <summary>
        /// The bool is true while a refresh runs; GetIsRefreshingEntitlementsAsync gives the
        /// current value to late subscribers.
        /// </summary>
        event EventHandler<bool> RefreshingEntitlementsStatusChangeEvent;

        Task RefreshEntitlementsAsync();

        Task<bool> GetIsRefreshingEntitlementsAsync();
    }
}
