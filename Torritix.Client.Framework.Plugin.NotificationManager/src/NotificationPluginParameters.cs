/*
 * Gathers the notification manager's shared collaborators into one object built from an agent. The
 * constructor stores plugin lookups as delegates, so each call asks the agent's plugin manager
 * again. It then builds caches and stores that all reach secure storage through one storage
 * lookup. The order of construction follows dependencies: the notification details feed the
 * operation queue and cache, and the tray launcher needs the operation cache.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Marked as Windows only for the platform analyzer.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal class NotificationPluginParameters : INotificationPluginParameters
    {
        private bool _disposed;
        public ILog Log { get; }
        public OperationQueueBySid OperationQueueBySid { get; }
        public IOperationCache OperationCache { get; }
        /// <summary>
        /// Maps a session id to a user's SID and defaults to LogonUtil.GetSidForSessionId.
        /// </summary>
        public Func<uint, string> GetSidForSessionIdFunc { get; }
        public IResponseCache ResponseCache { get; }
        /// <summary>
        /// Set once at creation through init.
        /// </summary>
        public bool IsRunning { get; init; }
        /// <summary>
        /// Yields null when no plugin has the id or the plugin found is not an
        /// INotificationResponse.
        /// </summary>
        public Func<Guid, INotificationResponse?> GetPluginFunc { get; }
        public Func<ISecureDataStorageAsync?> GetStoragePluginFunc { get; }
        public Func<IPreference?> GetPreferencePluginFunc { get; }
        public ISystrayLauncher SystrayLauncher { get; }
        public Func<INotificationProtocolURI?> GetNotificationProtocolUriPluginFunc { get; }
        /// <summary>
        /// Declared nullable, but the constructor always assigns it.
        /// </summary>
        public Func<IAsyncDataAccessor<ICallerContext>>? GetCallerContextFunc { get; }
        public NotificationDetails NotificationDetails { get; }

        /// <summary>
        /// Builds the manager's caches and stores over the agent's plugins; a session's user is the SID of its
        /// shell unless <paramref name="getSidForSessionIdFunc"/> says otherwise.
        /// </summary>
        public NotificationPluginParameters(IAgent agent, string logId, Func<uint, string>? getSidForSessionIdFunc = null)
        {
            // The cast throws InvalidCastException if the agent does not implement ILogFactory.
            Log = ((ILogFactory)agent).CreateLogger(logId, typeof(NotificationPluginParameters));
            GetSidForSessionIdFunc = getSidForSessionIdFunc ?? LogonUtil.GetSidForSessionId;
            // The lookup runs on each delegate call, not once here, so callers must handle a null
            // result.
            GetStoragePluginFunc = () => agent.PluginManager.FindPluginByType<ISecureDataStorageAsync>();
            GetPreferencePluginFunc = () => agent.PluginManager.FindPluginByType(typeof(IPreference)) as IPreference;
            GetNotificationProtocolUriPluginFunc = () => agent.PluginManager.FindPluginByType(typeof(INotificationProtocolURI)) as INotificationProtocolURI;
            GetPluginFunc = pluginId => agent.PluginManager.FindPluginByGuid(pluginId) as INotificationResponse;
            GetCallerContextFunc = () => AsyncDataAccessor<ICallerContext>.Instance;
            // Built before the queue and cache because both take this instance.
            NotificationDetails = new NotificationDetails(new NotificationDetailStorage(GetStoragePluginFunc, Log));
            // Receives the Get method as a delegate, so the queue reads details through the shared
            // instance.
            OperationQueueBySid = new OperationQueueBySid(NotificationDetails.Get);
            OperationCache = new OperationCache(Log,
                new OperationHistoryByNotificationId(new OperationHistoryStorage(GetStoragePluginFunc, Log)),
                new LatestResponseTypeByNotificationIdBySid(new LatestResponseTypeStorage(GetStoragePluginFunc, Log)),
                NotificationDetails);
            // Given GetPluginFunc so responses can be routed to the plugin named by a Guid.
            ResponseCache = new ResponseCache(Log, GetPluginFunc, new OperationResultStorage(GetStoragePluginFunc, Log), new UserActionStorage(GetStoragePluginFunc, Log));
            // Built last because it subscribes to the operation cache's restored-notification
            // event.
            SystrayLauncher = new SystrayLauncher(agent, Log, OperationCache);
        }

        public void Dispose()
        {
            // Routes through the virtual overload so a derived class can extend cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes only the tray launcher. The other members are not disposed here, and a second
        /// call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                SystrayLauncher.Dispose();
            }

            // Set whether or not disposing is true, so later calls return early.
            _disposed = true;
        }
    }
}
