using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.DCF.UA.Bradbury.API.Models;

namespace Torritix.DCF.UA.Bradbury.API.Interfaces
{
    /// <summary>
    /// The update API the Bradbury API plugin publishes: check, download and apply updates, and
    /// self-update registrations. Results of the long operations arrive through RaiseProgressChangedEvent.
    /// </summary>
    public interface IBradburyAPIs : IAgentPlugin
    {
        event EventHandler<OperationProgressChangedEventArgs> RaiseProgressChangedEvent;

        event EventHandler<TelemetryEvent> TelemetryEvent;

        event EventHandler CatalogChangedEvent;

        event EventHandler<SelfUpdateNotificationInfo> SelfUpdateNotification;

        Task<CurrentProgressInfo> CheckServiceStateAsync();

        Task GetApplicableUpdatesDataAsync(string clientRequestID, ApplicationInfo appinfo, ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        Task ApplyUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        Task DownloadUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        Task<DateTime> GetLastCheckForUpdateAsync(string clientRequestID, ApplicationInfo appinfo);

        Task<List<string>> GetInstalledComponentListAsync(string clientRequestID, ApplicationInfo appinfo);

        Task CancelCurrentOperationAsync(string clientRequestID, ApplicationInfo appinfo);

        Task<bool> RegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, SelfUpdateClient client);

        Task<bool> UnRegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, string componentId);
    }
}
